/*
 * Logging entry points whose calls the compiler removes unless BUILD_TARGET_DEBUG or
 * BUILD_TARGET_STAGING is defined (DEBUG_LOG_INFO for Info). Their bodies are empty, so calls that
 * are kept still do nothing.
 */
using System.Diagnostics;

namespace AppDebug
{
public static class Log
{
	[Conditional("BUILD_TARGET_DEBUG")]
	[Conditional("BUILD_TARGET_STAGING")]
	public static void Print(string str)
	{
	}
	
	[Conditional("BUILD_TARGET_DEBUG")]
	[Conditional("BUILD_TARGET_STAGING")]
	public static void Warning(string str)
	{
	}
	
	[Conditional("BUILD_TARGET_DEBUG")]
	[Conditional("BUILD_TARGET_STAGING")]
	public static void Error(string str)
	{
	}
	
	[Conditional("DEBUG_LOG_INFO")]
	public static void Info(string str)
	{
	}
}
}
