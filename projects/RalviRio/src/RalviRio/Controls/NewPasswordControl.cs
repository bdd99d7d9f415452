/*
 * Lays out two masked boxes, each beside its label, for a password and its confirmation, and
 * checks them in a fixed order. GetTextForValidationResult turns each result into the message to
 * show, giving null for success. Password returns the raw text of the first box, whether or not it
 * has been checked.
 */
using System;
using System.Windows.Forms;

namespace RalviRio.Controls {

	/// <summary>
	/// Two boxes for a new password and its confirmation. ValidatePassword tells whether both are empty, one of them
	/// is, they differ, or the password is one of the forbidden ones (blank only).
	/// </summary>
	internal class NewPasswordControl : MSUserControl {

		private readonly MSLabel lblPassword = new MSLabel();
		private readonly MSLabel lblConfirmation = new MSLabel();
		private readonly MSTextBox edtPassword = new MSTextBox();
		private readonly MSTextBox edtConfirmation = new MSTextBox();

		public NewPasswordControl() {
			lblPassword.Text = "New password:";
			lblConfirmation.Text = "Confirm password:";
			lblPassword.SetBounds(0, 3, 120, 16);
			lblConfirmation.SetBounds(0, 33, 120, 16);
			edtPassword.SetBounds(125, 0, 200, 21);
			edtConfirmation.SetBounds(125, 30, 200, 21);
			edtPassword.UseSystemPasswordChar = true;
			edtConfirmation.UseSystemPasswordChar = true;
			// Both boxes stretch with the control's width, while their labels keep a fixed width
			// of 120.
			edtPassword.Anchor = edtConfirmation.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			Controls.Add(lblPassword);
			Controls.Add(edtPassword);
			Controls.Add(lblConfirmation);
			Controls.Add(edtConfirmation);
		}

		public string Password {
			get { return edtPassword.Text; }
		}

		public PasswordValidation.PasswordValidationResult ValidatePassword() {
			string password = edtPassword.Text;
			string confirmation = edtConfirmation.Text;
			// The checks run in order and the first one that fails is returned. Emptiness of
			// either box is tested before the comparison, so an empty password with a filled
			// confirmation gives EmptyNoMatch, not NoMatch.
			if (password.Length == 0) {
				return confirmation.Length == 0 ? PasswordValidation.PasswordValidationResult.Empty : PasswordValidation.PasswordValidationResult.EmptyNoMatch;
			}
			if (confirmation.Length == 0) {
				return PasswordValidation.PasswordValidationResult.ConfirmationEmpty;
			}
			if (password != confirmation) {
				return PasswordValidation.PasswordValidationResult.NoMatch;
			}
			// This is reached only when both texts are equal and non-empty. A password of spaces
			// only, such as three blanks, is refused here. A password with leading or trailing
			// spaces passes, because Trim is used only for this test and not for the stored text.
			if (password.Trim().Length == 0) {
				return PasswordValidation.PasswordValidationResult.PasswordForbidden;
			}
			return PasswordValidation.PasswordValidationResult.Success;
		}

		public static string GetTextForValidationResult(PasswordValidation.PasswordValidationResult result) {
			switch (result) {
				case PasswordValidation.PasswordValidationResult.Success:
					return null;
				case PasswordValidation.PasswordValidationResult.Empty:
					return "No password was entered.";
				case PasswordValidation.PasswordValidationResult.EmptyNoMatch:
					return "The password is empty but its confirmation is not.";
				case PasswordValidation.PasswordValidationResult.ConfirmationEmpty:
					return "Please confirm the password.";
				case PasswordValidation.PasswordValidationResult.NoMatch:
					return "The passwords do not match.";
				case PasswordValidation.PasswordValidationResult.PasswordForbidden:
					return "This password cannot be used.";
				default:
					throw new ArgumentOutOfRangeException(nameof(result));
			}
		}
	}
}
