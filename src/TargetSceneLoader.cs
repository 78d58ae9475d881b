/*
 * Holds two text meshes, a point counter, a string and a StringBuilder, with no methods.
 */
using UnityEngine;
using System.Text;

public class TargetSceneLoader : MonoBehaviour
{
	public tk2dTextMesh text;
	public tk2dTextMesh helpText;
	
	private int _points = 0;	
	private string localString;	
	private StringBuilder builder = new StringBuilder();
}
