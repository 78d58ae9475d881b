/*
 * Turns the picture-list JSON into records holding an image URL and a rectangle. ParseItems
 * decodes the text with MiniJSON, reads the "images" array, and builds one record per element
 * through the dictionary constructor.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ImageInfoItem
{
	private ImageInfoItem()
	{
	}

	public ImageInfoItem( object jsonData )
	{
		IDictionary jsonDataAsDictionary = jsonData as IDictionary;
		ImageUrl = jsonDataAsDictionary[ "imageurl" ] as string;
		// Numbers arrive as JSON strings. A missing key or non-numeric text makes Int32.Parse
		// throw, which aborts parsing of the whole list.
		X = Int32.Parse(jsonDataAsDictionary[ "x" ] as string);
		Y = Int32.Parse(jsonDataAsDictionary[ "y" ] as string);
		Width = Int32.Parse(jsonDataAsDictionary[ "width" ] as string);
		Heigth = Int32.Parse(jsonDataAsDictionary[ "heigth" ] as string);
	}
 
	public string ImageUrl { get; set; }
 
	public Int32 X { get; set; }
	
	public Int32 Y { get; set; }
 
	public Int32 Width { get; set; }

	public Int32 Heigth { get; set; }
 
	public static List<ImageInfoItem> ParseItems( string json )
	{
		List<ImageInfoItem> imageInfoItems = new List<ImageInfoItem>();
		object jsonData = MiniJSON.jsonDecode( json );
		IDictionary jsonDataAsDictionary = jsonData as IDictionary;
		// The root must be an object that holds an "images" array.
		IList imagesArray = jsonDataAsDictionary[ "images" ] as IList;
		Debug.Log(imagesArray.Count);
		foreach ( object item in imagesArray )
		{
			imageInfoItems.Add( ParseItem( item ) );
		}
		return imageInfoItems;
	}
 
	public static ImageInfoItem ParseItem( object jsonData )
	{
		return new ImageInfoItem( jsonData );
	}
}
