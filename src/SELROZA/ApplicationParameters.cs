/*
 * Public static string fields shared by all code; each stays null until something assigns it.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
namespace SELROZA
{
	[Serializable]
	public static class ApplicationParameters
	{
		public static string pkName;

		public static string exosetPassword;

		public static string appStorePrefix;

		public static string store;
	}
}
