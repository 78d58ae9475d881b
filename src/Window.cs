/*
 * Base for sliding windows that share one static current window and a back stack. ShowWindow
 * closes the current window, slides itself in and waits for Escape. CloseWindow pushes itself onto
 * windowStack and slides out. DragWindow runs both animations behind a curtain whose collider
 * stays on while it runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

	public class Window : MonoBehaviour
	{
		/// <summary>
		/// Shared by all windows; it holds whichever window ShowWindow or a subclass's Start set
		/// last.
		/// </summary>
		protected static Window _showedWindow = null;
		
		//show and hide pos
		protected Vector3 _showedPos = new Vector3(0.0f,
				0.0f,
				0.0f);
		protected Vector3 _hiddenPos = new Vector3(5000.0f,
				0.0f,
				0.0f);
		
		protected static List<Window> windowStack;
		
		public tk2dSprite curtain;
		
		public virtual void ShowWindow()
		{
			if (_showedWindow != null)
			{
				_showedWindow.CloseWindow();
			}
			
			Debug.Log("Open " + gameObject.name);
			
			StartCoroutine(DragWindow(_showedPos, 0.5f, 0.5f, true));
			
			_showedWindow = this;			
			StartCoroutine("CheckBackButton");
		}
		
		public virtual void CloseWindow()
		{
			StopCoroutine("CheckBackButton");
			
			Debug.Log("Close " + gameObject.name);
			
			if (windowStack == null)
			{
				windowStack = new List<Window>();
			}
			windowStack.Add(this);
			
			StartCoroutine(DragWindow(_hiddenPos, 0.5f, 0.0f, false));
		}
		
		private IEnumerator CheckBackButton()
		{
			// Waits one frame so an Escape press from the frame of opening is not read again.
			yield return null;
			yield return StartCoroutine(WaitForKeyDown(KeyCode.Escape));
			Back();
		}
		
		private IEnumerator WaitForKeyDown(KeyCode keyCode)
		{
			while(!Input.GetKeyDown(keyCode))
			{
				yield return null;
			}
		}
	
		public virtual void Back()
		{
			StopCoroutine("CheckBackButton");
			// Windows destroyed with a scene left earlier are dropped first.
			if (windowStack != null)
			{
				windowStack.RemoveAll(w => w == null);
			}
			//If we have a stack of windows, go back to the previous one
			if (windowStack != null && windowStack.Count > 0)
			{
				Debug.Log("Stack " + windowStack[windowStack.Count - 1].gameObject.name);
			
				// Showing the previous window closes the current one, which appends the current
				// window to the stack. The two removals drop that new entry and then the window
				// just shown, so this relies on a window being shown at this point.
				windowStack[windowStack.Count - 1].ShowWindow();
				windowStack.RemoveAt(windowStack.Count - 1);
				windowStack.RemoveAt(windowStack.Count - 1);
			}
		}
		
		protected IEnumerator DragWindow(Vector3 to, float time, float pauseTime, bool show)
		{		
			curtain.gameObject.GetComponent<BoxCollider>().enabled = true;
			
			if (show)
			{
				curtain.color = new Color(0.0f, 0.0f, 0.0f, 1.0f);
			}
			else
			{
				curtain.color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
			}
		
			// When showing, the curtain starts opaque and fades out after the window jumps into
			// place. When hiding, it fades in, and the window moves away only once it is covered.
			yield return new WaitForSeconds(pauseTime);
			
			if (show)
			{
				transform.localPosition = to;
			}
			
			float t = 0;
			while (t < time)
			{
				float nt = Mathf.Clamp01(t/time);
				// Sine easing: at half the time, alpha is sin(π/4) ≈ 0.71.
				nt = Mathf.Sin(nt * Mathf.PI * 0.5f);
				if (show)
				{
					curtain.color = new Color(0.0f, 0.0f, 0.0f, 1.0f - nt);
				}
				else
				{
					curtain.color = new Color(0.0f, 0.0f, 0.0f, nt);
				}
				
				yield return 0;			
				t += tk2dUITime.deltaTime;
			}
			
			if (show)
			{
				curtain.color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
			}
			else
			{
				transform.localPosition = to;
				curtain.color = new Color(0.0f, 0.0f, 0.0f, 1.0f);
			}
			
			curtain.gameObject.GetComponent<BoxCollider>().enabled = false;
			
			yield return 0;
		}
	}
