/*
 * Wraps one id with value equality, hashing and a { id = ... } text form; two instances are equal
 * when their ids match under the default comparer.
 */
using System;
using System.Collections.Generic;

internal sealed class IdentityValue<TOuter>
{
	public TOuter id { get; }

	public IdentityValue(TOuter id)
	{
		this.id = id;
	}

	public override bool Equals(object value)
	{
		var other = value as IdentityValue<TOuter>;
		return object.ReferenceEquals(this, other) || ((other != null)
		 && EqualityComparer<TOuter>.Default.Equals(this.id, other.id));
	}

	public override int GetHashCode()
		=> unchecked(626899931 * -1521134295
		 + EqualityComparer<TOuter>.Default.GetHashCode(this.id));

	/// <summary>
	/// A null id formats as empty text.
	/// </summary>
	public override string ToString()
		=> string.Format((IFormatProvider)null, "{{ id = {0} }}", this.id != null ? this.id.ToString() : null);
}
