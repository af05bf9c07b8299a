/*
 * Calls executeAPI in the native plugin library once at start with an app identifier, logging any
 * exception instead of letting it propagate.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;

public class DmmDrm : MonoBehaviour
{
	[DllImport ("plugin", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	private static extern void executeAPI (string a);
	void Start(){
		try{
			executeAPI("YOUR_APP_ID");
		}catch(Exception e)
		{
			Debug.Log("drm error " + e.ToString());
		}
	}
}
