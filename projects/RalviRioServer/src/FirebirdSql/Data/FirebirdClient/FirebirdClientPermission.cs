/*
 * Declares the code-access permission and its matching attribute for the Firebird client, both
 * built on the framework's database permission base classes. Instances are made from a permission
 * state, a single connection string, another permission or an attribute; the attribute's
 * CreatePermission goes through the attribute constructor, and Copy through the permission-copy
 * constructor.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Security;
using System.Security.Permissions;

namespace FirebirdSql.Data.FirebirdClient
{
	[Serializable]
	public sealed class FirebirdClientPermission : DBDataPermission
	{
		#region Constructors

		/// <summary>
		/// The second Obsolete argument is true, so calling this constructor is a compile-time
		/// error; PermissionState.None is the supported form.
		/// </summary>
		[Obsolete("FbPermission() is obsolte call FbPermission(PermissionState.None)", true)]
		public FirebirdClientPermission()
			: this(PermissionState.None)
		{
		}

		public FirebirdClientPermission(PermissionState state)
			: base(state)
		{
		}

		[Obsolete("FbPermission(PermissionState, bool) is obsolete", true)]
		public FirebirdClientPermission(PermissionState state, bool allowBlankPassword)
			: base(state, allowBlankPassword)
		{
		}

		internal FirebirdClientPermission(string connectionString)
			: base(PermissionState.None)
		{
			// Grants access to exactly this connection string: AllowOnly with an empty restriction
			// list allows the string with no extra keywords added.
			Add(connectionString, string.Empty, KeyRestrictionBehavior.AllowOnly);
		}

		internal FirebirdClientPermission(DBDataPermission permission)
			: base(permission)
		{
		}

		internal FirebirdClientPermission(DBDataPermissionAttribute permissionAttribute)
			: base(permissionAttribute)
		{
		}

		#endregion

		#region DBDataPermission methods

		public override IPermission Copy()
		{
			return new FirebirdClientPermission(this);
		}

		public override void Add(string connectionString
			, string restrictions
			, KeyRestrictionBehavior behavior)
		{
			base.Add(connectionString, restrictions, behavior);
		}

		#endregion
	}

	[
		Serializable,
		AttributeUsage(
			AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Struct
			| AttributeTargets.Constructor | AttributeTargets.Method
			, AllowMultiple = true
			, Inherited = false
		)
	]
	public sealed class FirebirdClientPermissionAttribute : DBDataPermissionAttribute
	{
		#region Constructors

		public FirebirdClientPermissionAttribute(SecurityAction action) : base(action)
		{
		}

		#endregion

		#region DBDataPermissionAttribute methods

		public override IPermission CreatePermission()
		{
			return new FirebirdClientPermission(this);
		}

		#endregion
	}
}
