using System;
using System.Reflection;
using RalviRio.Common.Interfaces;

/// <summary>
/// Lets code deep inside a worker or an API call stop when its owner was asked to cancel: Attach names the owner (any object
/// with a bool CancellationPending) for the current thread, SafeToCancel throws ServerCancelledException once it is set.
/// </summary>
public static class CancellationGuard
{
	[ThreadStatic] private static Func<bool> _cancellationPending;

	public static IDisposable Attach(object owner)
	{
		Func<bool> previous = _cancellationPending;
		PropertyInfo property = owner?.GetType().GetProperty("CancellationPending", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		_cancellationPending = property == null ? null : (Func<bool>)(() => (bool)property.GetValue(owner));
		return new Detacher(previous);
	}

	public static void SafeToCancel()
	{
		Func<bool> pending = _cancellationPending;
		if (pending != null && pending())
			throw new ServerCancelledException();
	}

	private sealed class Detacher : IDisposable
	{
		private readonly Func<bool> _previous;

		public Detacher(Func<bool> previous)
		{
			_previous = previous;
		}

		public void Dispose()
		{
			_cancellationPending = _previous;
		}
	}
}
