/*
 * One picture on screen. SetContent sizes its hit box to the target rectangle from an
 * ImageInfoItem, then downloads the image into a sprite and raises OnCompleteLoad, which
 * ImageManager listens for to know the next round is ready.
 */
using UnityEngine;
using System.Collections;
using System;

public class ImageItem : MonoBehaviour 
{
	public tk2dSprite Sprite;
	public BoxCollider Box;
	private ImageInfoItem _imageInfoItem = null;
	
	public tk2dUIItem Find;
	public tk2dUIItem Fail;
	
	public float CenterX;
	public float CenterY;
	
	public event Action OnCompleteLoad;
	
	void Start()
	{
		
	}
	
	/// <summary>
	/// Shared across instances. It numbers each generated sprite collection, so ImageManager.Delete
	/// can find old ones by name.
	/// </summary>
	public static int Count = 0;
	
	public void SetContent(ImageInfoItem item)
	{
		_imageInfoItem = item;
			
		// Maps 0..1000 source coordinates onto a 12-unit square centred on 0, with Y flipped. For
		// X=100, Y=200, Width=200, Heigth=100: x = 1.2 + 1.2 - 6 = -3.6, y = 9.6 - 0.6 - 6 = 3.0,
		// and the box is 2.4 by 1.2.
		float x = 12f * item.X / 1000f;
		float y = 12f * (1000 - item.Y) / 1000f;
		
		x = x + 12f * item.Width / 2000f - 6;
		y = y - 12f * item.Heigth / 2000f - 6;
		
		Box.center = new Vector3(x, y, 0);
		
		CenterX = x;
		CenterY = y;
		
		float width = 12f * item.Width / 1000f;
		float heigth = 12f * item.Heigth / 1000f;
		
		Box.size = new Vector3(width, heigth, 0);
		
		StartCoroutine(DownloadImage(item.ImageUrl));
	}

	IEnumerator  DownloadImage(string uri) 
	{		
		Debug.Log("dowload Image" + uri);
		WWW www = new WWW(uri);
 
		float elapsedTime = 0.0f;
 
		while (!www.isDone) 
		{
			elapsedTime += Time.deltaTime;
    	
			// Gives up after ten seconds. On timeout or error, OnCompleteLoad is never raised.
			if (elapsedTime >= 10.0f)
				break;
		
    	           yield return null;
	    	}
	 
    	       if (!www.isDone || !string.IsNullOrEmpty(www.error)) 
			{
				Debug.LogError("More games Load Failed");
				yield break;
	   		}
			
		Texture2D texTmp = new Texture2D(1000, 1000);
		www.LoadImageIntoTexture(texTmp);
		
		Vector2 AnchorPos = tk2dSpriteGeomGen.GetAnchorOffset(
                            tk2dBaseSprite.Anchor.MiddleCenter, texTmp.width, texTmp.height);
		tk2dSpriteCollectionData collection = tk2dRuntime.SpriteCollectionGenerator.CreateFromTexture(
                            texTmp, new tk2dSpriteCollectionSize(), 
                            new Rect(0, 0, texTmp.width, texTmp.height), AnchorPos);
		Sprite.SetSprite(collection, 0);
		
		Debug.Log("Complete load " + uri);
		
		collection.name = "collection" + Count.ToString();
		Count++;
		if (OnCompleteLoad != null)
		{
			OnCompleteLoad();
		}
	}
}
