/*
 * Drives the picture sequence. Start checks connectivity, downloads the picture list, then creates
 * an off-screen NEXT instance and calls ShowNextRound. ShowNextRound saves progress, fades a
 * curtain, swaps the preloaded NEXT into NOW, preloads the following picture and raises
 * OnStartRaund. If NEXT has not loaded yet, it waits for NEXT's OnCompleteLoad and calls itself
 * again. ImageShowed and LastShowed tell GameManager whether taps count and whether another
 * picture exists.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.IO;

public class ImageManager : MonoBehaviour
{
	public GameObject ImagePrefab;
	
	public List<ImageInfoItem> ImageInfoItems;	
	
	public tk2dSprite LoadAnimation;
	
	public tk2dTextMesh NoConnectionText;
	Action OnJsonLoadComplete = null;
	
	/// <summary>
	/// Set to true only by an ImageItem's OnCompleteLoad; ShowNextRound swaps pictures only when it
	/// is true.
	/// </summary>
	private bool _nextReady = false;
	
	Vector3 _showPos = new Vector3(0.0f, 220.0f, 0.0f);
	Vector3 _donShowPos = new Vector3(3000.0f, 245.0f, 0.0f);
	
	private bool _firstImage = true;
	
	public tk2dSprite Curtain;
	
	public GameObject NOW;
	public GameObject NEXT;
	
	public GameObject Parent;
	
	public bool ImageShowed = false;
	
	public bool LastShowed = false;
	
	public Action OnStartRaund;
	
	public Window ComingSoonWindow;
	
	/// <summary>
	/// Where the picture list is downloaded from, and the page the connection check opens.
	/// </summary>
	public string ImagesListUrl = "http://203.0.113.10/projects/findSlender/FindSlenderImages.json";
	public string ConnectionCheckUrl = "http://www.google.com";
	
	void Start()
	{
		if (NoConnection())
		{
			NoConnectionText.enabled = true;
			Curtain.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
		}
		else
		{
			LoadAnimation.transform.position = _showPos;
			NoConnectionText.transform.position = _donShowPos;
			if (ImageInfoItems == null)
				StartCoroutine(StartLoad(ImagesListUrl + "?r=" + UnityEngine.Random.Range(0, Int32.MaxValue)));
		}
			
		OnJsonLoadComplete += () =>
		{
			NEXT = Instantiate(ImagePrefab) as GameObject;
			NEXT.transform.parent = Parent.transform;
			NEXT.transform.localPosition = _donShowPos;
			_nextReady = false;
			// _firstImage is still true here, so this call takes the first-image branch and loads
			// the first picture.
			StartCoroutine(ShowNextRound(0));
		};
	}
	
	public IEnumerator ShowNextRound(int inc)
	{
		bool startRound = false;
		ImageShowed = false;
		Debug.Log("ShowNextRound");
		float time = 1.0f;
		
		// Progress is bumped and saved before the swap. The not-ready retry passes 0, so the same
		// picture is not counted twice.
		PlayerInformation.SharedInformation.LastImageNumber += inc;
		PlayerInformation.SharedInformation.Save(true);
		// ImageItem.Count is the number of sprite collections made so far.
		StartCoroutine(Delete(ImageItem.Count));
		
		if (!_firstImage)
		{
			float t = 0;
			while (t < time)
			{
				float nt = Mathf.Clamp01(t/time);
				nt = Mathf.Sin(nt * Mathf.PI * 0.5f);
				Curtain.color = new Color(1.0f, 1.0f, 1.0f, nt);
				
				yield return 0;
				
				t += tk2dUITime.deltaTime;
			}
			Curtain.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		}
		
		if (_nextReady)
		{
			LoadAnimation.transform.position = _donShowPos;
			
			Destroy(NOW);
			NOW = Instantiate(NEXT) as GameObject;
			NOW.transform.parent = Parent.transform;
			NOW.transform.localPosition = _showPos;
			Destroy(NEXT);
			NEXT = Instantiate(ImagePrefab) as GameObject;
			NEXT.transform.parent = Parent.transform;
			NEXT.transform.localPosition = _donShowPos;
			
			// The next picture index is LastImageNumber + 1. With 5 items and LastImageNumber 3, 5
			// <= 4 is false, so item 4 preloads; at LastImageNumber 4, LastShowed is set instead.
			if (ImageInfoItems.Count <= PlayerInformation.SharedInformation.LastImageNumber + 1)
			{
				LastShowed = true;
			}
			else
			{
				NEXT.GetComponent<ImageItem>().SetContent(ImageInfoItems[PlayerInformation.SharedInformation.LastImageNumber + 1]);	
				_nextReady = false;
				
				NEXT.GetComponent<ImageItem>().OnCompleteLoad += () =>
				{
					_nextReady = true;
				};
			}
			
			startRound = true;
			ImageShowed = true;
		}
		else
		{
			//Error catcher
			if (_firstImage)
			{
				Debug.Log("_firstImage");
				// On the first call, this loads the picture after the saved one. Once it arrives,
				// ShowNextRound(1) counts it and shows it.
				if (ImageInfoItems.Count <= PlayerInformation.SharedInformation.LastImageNumber + 1)
				{
					ComingSoonWindow.ShowWindow();
				}
				else
				{
					NEXT.GetComponent<ImageItem>().SetContent(ImageInfoItems[PlayerInformation.SharedInformation.LastImageNumber + 1]);
				
					NEXT.GetComponent<ImageItem>().OnCompleteLoad += () =>
					{
						_nextReady = true;
						StartCoroutine(ShowNextRound(1));
					};
				}
			}
			else
			{
				Debug.Log("!NOT READY");
				
				LoadAnimation.transform.position = _showPos;
				// Hides the current picture and shows the loading sprite until NEXT finishes.
				NOW.transform.position = _donShowPos;
				
				NEXT.GetComponent<ImageItem>().OnCompleteLoad += () =>
				{
					_nextReady = true;
					StartCoroutine(ShowNextRound(0));
				};
			}
		}
		
		if (!_firstImage)
		{
			Curtain.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
		}
		else
		{
			_firstImage = false;
		}
		
		if (startRound)
		{
			if (OnStartRaund != null)
			{
				OnStartRaund();
			}
		}
		
		yield return 0;
	}
	
	IEnumerator StartLoad(string uri)
    {
		WWW www = new WWW(uri);
 
		float elapsedTime = 0.0f;
 
		while(!www.isDone)
		{
		    elapsedTime += Time.deltaTime;
			
			if( elapsedTime >= 10.0f )
				break;
	
		    yield return null;
		}
 
		// On timeout or error, the list is never parsed and no round starts.
		if( !www.isDone || !string.IsNullOrEmpty(www.error) )
		{
			Debug.LogError("ImagesInfo Load Failed");
			yield break;
		}
		
		Debug.Log("www.text   " + www.text);
		
		// Parse JSON looking for items
		ImageInfoItems = ImageInfoItem.ParseItems(www.text);
		
		if (OnJsonLoadComplete != null)
		{
			OnJsonLoadComplete();
		}

    }
	
	private bool NoConnection()
	{
        try
		{
           // Blocks while opening the check URL. Only a WebException counts as no connection;
           // other exceptions propagate.
           System.Net.WebClient client = new System.Net.WebClient();
           using (Stream stream = client.OpenRead(ConnectionCheckUrl))
            {
            return false;
            }
        }
        catch (System.Net.WebException) 
		{
            return true;
        }
    }
	
	/// <summary>
	/// Running total of collections destroyed by Delete.
	/// </summary>
	int deleted = 0;
	
	IEnumerator Delete(int count)
	{
		GC.Collect();
        Resources.UnloadUnusedAssets();
		// Removes old collections by name. With count 5 and 1 deleted so far, collection2 is
		// destroyed, deleted becomes 2, and count - 3 is 2, so no sweep runs.
		GameObject old = GameObject.Find("collection" + (count - 3).ToString());
		if (old != null)
		{
			Destroy(old);
			deleted += 1;
		}
		
		// If earlier collections were missed, sweeps from index 0 until the total reaches count -
		// 3.
		if (count - 3 > deleted)
		{
			for (int i = 0; i < count - 3; i++)
			{
				GameObject oldOld = GameObject.Find("collection" + i.ToString());
				if (oldOld != null)
				{
					Destroy(oldOld);
					deleted += 1;
				}
				
				if (count - 3 <= deleted)
				{
					break;
				}
			}
		}
		
		yield return 0;
	}
}
