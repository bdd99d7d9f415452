/*
 * Read-only view over a recovery property bag that holds a database header. It exposes the ODS
 * version and transaction counters under fixed property names.
 */
using System;

internal sealed class DatabaseHeaderInfo
{
	private readonly RecoveryProperties _properties;

	internal DatabaseHeaderInfo(RecoveryProperties properties)
	{
		if (properties == null)
		{
			throw new ArgumentNullException("properties");
		}
		_properties = properties;
	}

	public PropertyBag RawProperties
	{
		get
		{
			return _properties;
		}
	}

	public string OdsVersion
	{
		get
		{
			return _properties.ReadString("ODS version");
		}
	}

	public long OldestTransaction
	{
		get
		{
			// If ReadInt64 yields no value, .Value throws, so these counters require the property
			// to be present.
			return _properties.ReadInt64("Oldest transaction").Value;
		}
	}

	public long OldestActive
	{
		get
		{
			return _properties.ReadInt64("Oldest active").Value;
		}
	}

	public long NextTransaction
	{
		get
		{
			return _properties.ReadInt64("Next transaction").Value;
		}
	}
}
