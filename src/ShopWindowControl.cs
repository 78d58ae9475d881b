/*
 * Shop window that sells coin packs through IAPManager. Each pack button calls Buy with its
 * product id. Buy locks the window, dims its curtain and moves the Load sprite to a nearer depth.
 * The purchased, cancelled and error events each undo those three steps.
 */
using UnityEngine;
using Assets.Scripts.IAP;

public class ShopWindowControl : Window
{
	public tk2dUIItem BackButton;
	
	public tk2dUIItem Buy100;
	public tk2dUIItem Buy300;
	public tk2dUIItem Buy700;
	public tk2dUIItem Buy1500;
	public tk2dUIItem Buy4500;
	
	public tk2dSprite Load;
	
	/// <summary>
	/// False while a purchase is pending; it blocks Back and any further Buy calls.
	/// </summary>
	private bool _active = true;
	
	void Start()
	{
		BackButton.OnClick += () =>
		{
			if (_active)
			{
				Back();
			}
		};
		Buy100.OnClick += () => 
		{
			Buy("com.pririrex.findslender.money100");
		};
		Buy300.OnClick += () => 
		{
			Buy("com.pririrex.findslender.money300");
		};
		Buy700.OnClick += () => 
		{
			Buy("com.pririrex.findslender.money700");
		};
		Buy1500.OnClick += () => 
		{
			Buy("com.pririrex.findslender.money1500");
		};
		Buy4500.OnClick += () => 
		{
			Buy("com.pririrex.findslender.money4500");
		};
		
		IAPManager.PurchaseManager.OnInitializationComplete += delegate(ItemInformation[] obj) 
		{
			Debug.Log("IAPManager in init!!!!!!!");
			Debug.Log("IAPManager in init!!!!!!!");
			Debug.Log("IAPManager in init!!!!!!!");
			Debug.Log("IAPManager in init!!!!!!!");
		};
		IAPManager.PurchaseManager.OnItemPurchased += delegate(PurchaseInformation obj) 
		{
			Debug.Log("OnItemPurchased!!!!!!!");
			_active = true;
			curtain.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
			// Only restores the UI; no coins are added in this handler.
			Load.transform.localPosition = new Vector3(0.0f, 117.0f, -100.0f);
		};
		IAPManager.PurchaseManager.OnItemPurchasingCancel += delegate () 
		{
			Debug.Log("OnItemPurchasingCancel!!!!!!!");
			_active = true;
			curtain.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
			Load.transform.localPosition = new Vector3(0.0f, 117.0f, -100.0f);
		};
		IAPManager.PurchaseManager.OnItemPurchasingError += delegate(string obj) 
		{
			Debug.Log("OnItemPurchasingError!!!!!!! ");
			_active = true;
			curtain.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
			Load.transform.localPosition = new Vector3(0.0f, 117.0f, -100.0f);
		};
	}
	
	private void Buy(string id)
	{
		// Ignored until IAPManager reports it is initialized, so early taps do nothing.
		if (_active && IAPManager.PurchaseManager.IsInitialized)
		{
			_active = false;
			curtain.color = new Color(1.0f, 1.0f, 1.0f, 0.8f);
			Load.transform.localPosition = new Vector3(0.0f, 117.0f, -5.0f);
			IAPManager.PurchaseManager.Buy(id);
		}	
	}
}
