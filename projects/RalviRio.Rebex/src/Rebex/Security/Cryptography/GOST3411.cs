/*
 * Abstract GOST hash base that stores the parameter set as a dotted OID string, fixes a 256-bit
 * hash size and refuses construction when only FIPS algorithms are allowed. Create always returns
 * the CryptoAPI-backed subclass, which reads ParameterSetValue whenever it initializes its native
 * hash.
 */
using System;
using System.Security.Cryptography;

namespace Rebex.Security.Cryptography
{
	public abstract class GOST3411 : HashAlgorithm
	{
		public string ParameterSet
		{
			get { return ParameterSetValue; }
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}
				// try converting friendly name to oid
				value = new Pkcs.OidNode(value).Oid.Value;
				// The setter stores the value and reinitializes the native hash so it is used
				// right away.
				ParameterSetValue = value;
				Initialize();
			}
		}

		protected string ParameterSetValue = "1.2.643.2.2.30.1";

		protected GOST3411()
		{
			if (CryptoHelper.UseFipsAlgorithmsOnly)
			{
				throw new CryptographicException("Algorithm not supported in FIPS-compliant version.");
			}
			HashSizeValue = 256;
		}

		/// <summary>
		/// Creates a new instance of the cryptographic object.
		/// </summary>
		public static new GOST3411 Create()
		{
			return new GOST3411CryptoServiceProvider();
		}
	}
}
