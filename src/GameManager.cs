/*
 * Runs the in-round economy and timer. It charges coins for hints, skips and wrong taps, pays out
 * for correct finds, and drains a time slider each round. ImageManager raises StartRound when a
 * new picture is shown, which restarts the slider and hooks that picture's Find and Fail buttons
 * to this class. Spend is the single gate for costs: when coins run short it opens the shop and
 * sets Pause, which freezes the slider.
 */
using UnityEngine;
using System.Collections;

public class GameManager : MonoBehaviour
{
	public ImageManager ImageManag;
	
	public tk2dUIScrollbar Slider;
	
	public bool Pause = true;
	
	public tk2dTextMesh MoneyCountText;
	
	public tk2dUIItem Skip;
	
	public tk2dUIItem Help;
	public tk2dSprite HelpImage;
	
	public Window ShopWindow;
	public Window ComingSoonWindow;
	
	private bool _stopHelp;
	
	/// <summary>
	/// Suffix for the interstitial cache key. It grows after each shown ad, so later ads are cached
	/// under "gp1", "gp2" and so on.
	/// </summary>
	private int _cbCount = 0;
	
	void Start()
	{
		_stopHelp = false;
		HelpImage.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
		
		Help.OnClick += () => 
		{
			// The && short-circuits, so nothing is charged while no picture is shown.
			if (ImageManag.ImageShowed && Spend(40))
			{
				StartCoroutine("HelpShow");
			}
		};
		
		MoneyCountText.text = PlayerInformation.SharedInformation.Money.ToString();
		ImageManag.OnStartRaund += StartRound;
		Skip.OnClick += () =>
		{
			if (ImageManag.ImageShowed && Spend(55))
			{
				if (ImageManag.LastShowed)
				{
					ComingSoonWindow.ShowWindow();
				}
				else
				{
					StartCoroutine(ImageManag.ShowNextRound(1));
				}
			}
		};
		
		Chartboost.CBManager.didShowInterstitialEvent += delegate(string obj) 
		{
			_cbCount++;
			Chartboost.CBBinding.cacheInterstitial("gp" + _cbCount.ToString());
		};
	}
	
	void Update()
	{
		MoneyCountText.text = PlayerInformation.SharedInformation.Money.ToString();
	}
	
	public void StartRound()
	{
		Debug.Log("startRound");
		_stopHelp = false;
		// Stopping by name before starting means only one drain runs when rounds start back to
		// back.
		StopCoroutine("DropSliderValue");
		StartCoroutine("DropSliderValue");
		// NOW is a new instance each round, so these handlers are attached once per picture.
		ImageManag.NOW.GetComponent<ImageItem>().Find.OnClick += Find;
		ImageManag.NOW.GetComponent<ImageItem>().Fail.OnClick += Fail;
		if (Chartboost.CBBinding.hasCachedInterstitial("gp"))
		{
			Chartboost.CBBinding.showInterstitial("gp");
		}
		else if (Chartboost.CBBinding.hasCachedInterstitial("gp" + _cbCount.ToString()))
		{
			Chartboost.CBBinding.showInterstitial("gp" + _cbCount.ToString());
		}
	}
	
	/// <summary>
	/// Moves the slider from 1 to 0 over 25 seconds of unpaused time; after 10 s it reads 1 - 10/25
	/// = 0.6. While paused the loop keeps yielding without adding time, so the round resumes where
	/// it stopped.
	/// </summary>
	private IEnumerator DropSliderValue()
	{
		float t = 0;
		const float MaxTime = 25;
		while (t < MaxTime)
		{
			float nt = Mathf.Clamp01(t/MaxTime);
			Slider.Value = 1.0f - nt;
			
			if (!Pause)
			{
				t += tk2dUITime.deltaTime;
			}
			yield return 0;
		}
		
		Slider.Value = 0;
	}
	
	private void Find()
	{		
		if (ImageManag.ImageShowed)
		{
			// A find before the slider empties pays 3 coins; after that it pays 2.
			if (Slider.Value != 0)
			{
				PlayerInformation.SharedInformation.Money += 3;
			}
			else
			{
				PlayerInformation.SharedInformation.Money += 2;
			}
			
			// Ends any hint blink still running in HelpShow.
			_stopHelp = true;
			
			if (ImageManag.LastShowed)
			{
				ComingSoonWindow.ShowWindow();
			}
			else
			{
				StartCoroutine(ImageManag.ShowNextRound(1));
			}
		}
	}
	
	private void Fail()
	{
		if (ImageManag.ImageShowed && Spend(5))
		{
			Debug.Log("LOL!!!");
		}
	}
	
	private IEnumerator HelpShow()
	{
		Debug.Log("HELP!");
		HelpImage.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
		HelpImage.transform.parent = ImageManag.NOW.transform;
		// The hint is placed in NOW's local space at its centre scaled by 100, then re-parented
		// back. Unity keeps the world position on re-parenting, so the hint stays over the target.
		HelpImage.transform.localPosition = new Vector3(ImageManag.NOW.GetComponent<ImageItem>().CenterX * 100, 
			ImageManag.NOW.GetComponent<ImageItem>().CenterY * 100, -1);
		HelpImage.transform.parent = transform;
		float t = 0;
		while (t < 2)
		{
			float nt = Mathf.Clamp01(t/(2));
			// A sine over 10π across the two seconds gives five flashes.
			nt = Mathf.Sin(nt * Mathf.PI * 10);
			HelpImage.color = new Color(1.0f, 1.0f, 1.0f, nt);			
			
			if (_stopHelp == true)
			{
				Debug.Log("stop help");
				break;
			}
			
			yield return 0;
			
			t += tk2dUITime.deltaTime;
		}
		
		HelpImage.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
		// Cleared so the next hint can run its full time.
		_stopHelp = false;
		yield return 0;
	}
	
	private void OpenShop()
	{
		ShopWindow.ShowWindow();
		Pause = true;
	}
	
	private bool Spend(int count)
	{
		if (PlayerInformation.SharedInformation.Money >= count)
		{
			PlayerInformation.SharedInformation.Money -= count;
			return true;
		}
		else
		{
			OpenShop();
			return false;
		}
	}
}
