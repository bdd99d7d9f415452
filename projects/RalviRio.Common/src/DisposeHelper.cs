using System;
using System.Threading;

/// <summary>
/// Disposes objects held in fields or variables and clears the reference.
/// </summary>
public static class DisposeHelper
{
	/// <summary>
	/// Disposes the object (if any) and sets the reference to null; the reference is cleared first, so a second call does nothing.
	/// </summary>
	public static void DisposeAndNull<T>(ref T obj) where T : class
	{
		T o = Interlocked.Exchange(ref obj, null);
		(o as IDisposable)?.Dispose();
	}

	public static void Dispose<T>(ref T obj) where T : class
	{
		DisposeAndNull(ref obj);
	}

	public static void DisposeAndClear<T>(ref T obj) where T : class
	{
		DisposeAndNull(ref obj);
	}

	public static void DisposeAndSetToNull<T>(ref T obj) where T : class
	{
		DisposeAndNull(ref obj);
	}

	public static void DisposeRef<T>(ref T obj) where T : class
	{
		DisposeAndNull(ref obj);
	}

	public static void Free<T>(ref T obj) where T : class
	{
		DisposeAndNull(ref obj);
	}

	public static void RemoveAndDispose<T>(ref T obj) where T : class
	{
		DisposeAndNull(ref obj);
	}

	/// <summary>
	/// Disposes the object and sets the reference to null; an exception thrown while disposing is logged, not passed on.
	/// </summary>
	public static void SafeDisposeAndNull<T>(ref T obj) where T : class
	{
		try
		{
			DisposeAndNull(ref obj);
		}
		catch (Exception ex)
		{
			Logger.Exception("DisposeHelper.SafeDisposeAndNull", ex);
		}
	}

	public static void SafeDispose<T>(ref T obj) where T : class
	{
		SafeDisposeAndNull(ref obj);
	}

	public static void SafeDispose(IDisposable obj)
	{
		try
		{
			obj?.Dispose();
		}
		catch (Exception ex)
		{
			Logger.Exception("DisposeHelper.SafeDispose", ex);
		}
	}
}
