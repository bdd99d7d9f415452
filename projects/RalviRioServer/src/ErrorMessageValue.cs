/*
 * Wraps one value with value equality: two instances are equal when their ErrorMessage values
 * match under the default comparer, nulls included.
 */
using System;
using System.Collections.Generic;

internal sealed class ErrorMessageValue<TOuter>
{
	public TOuter ErrorMessage { get; }

	public ErrorMessageValue(TOuter ErrorMessage)
	{
		this.ErrorMessage = ErrorMessage;
	}

	public override bool Equals(object value)
	{
		var other = value as ErrorMessageValue<TOuter>;
		return object.ReferenceEquals(this, other) || ((other != null)
		 && EqualityComparer<TOuter>.Default.Equals(this.ErrorMessage, other.ErrorMessage));
	}

	/// <summary>
	/// The constant seed is multiplied in unchecked arithmetic, so overflow wraps instead of
	/// throwing.
	/// </summary>
	public override int GetHashCode()
		=> unchecked(-1759155889 * -1521134295
		 + EqualityComparer<TOuter>.Default.GetHashCode(this.ErrorMessage));

	public override string ToString()
		=> string.Format((IFormatProvider)null, "{{ ErrorMessage = {0} }}", this.ErrorMessage != null ? this.ErrorMessage.ToString() : null);
}
