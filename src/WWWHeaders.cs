/*
 * Builds an HTTP Basic Authorization value by ASCII-encoding "user:password" and Base64-encoding
 * it, then adds it to a header Hashtable and returns that same table so calls can chain.
 */
using System;
using System.Collections;
using System.Net;
using System.Text;
using UnityEngine;

public static class WWWHeaders
{
	public static string CreateAuthorization(string aUserName, string aPassword)
	{
		return "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(aUserName + ":" + aPassword));
	}

	public static Hashtable AddAuthorizationHeader(this Hashtable aHeaders, string aUserName, string aPassword)
	{
		// Hashtable.Add throws if an "Authorization" key is already present.
		aHeaders.Add("Authorization", CreateAuthorization(aUserName, aPassword));
		return aHeaders;
	}
}
