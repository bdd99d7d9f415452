/*
 * Emits the login page's HTML as one table through successive Write and WriteLine calls, in a
 * fixed row order. The rows are a heading translated from LoginLabels, the caption used both as a
 * tooltip and as visible text, the request's message, an optional warning picked by the request's
 * error code, the user name label and value, the password label and the submit button.
 */
using Models;
using Rendering;

namespace LoginPages
{
    /// <summary>
    /// Renders the login form.
    /// </summary>
    public class LoginPageView : ViewBase<LoginModel>
    {
        /// <summary>
        /// Writes the login form and adds login warning messages
        /// </summary>
        public override void Execute()
        {
            WriteLine("<table>");
            WriteLine("    <tr>        <th class=\"FieldBox\">            <h1>");
            // The heading text goes through the localizer, while the caption below is written from
            // LoginLabels as it stands.
            Write(Localizer.Translate(LoginLabels));
            WriteLine("            </h1>            <p title=\"");
            Write(LoginLabels.Caption);
            WriteLine("\">");
            Write(LoginLabels.Caption);
            WriteLine("</p>            <p>");
            Write(LoginRequest.Message);
            WriteLine("</p>        </th>    </tr>    <tr>        <td class=\"FieldBox\">");
            // Only the three listed codes produce a warning paragraph; any other code, including
            // null, leaves the warning cell empty while its row is still written.
            switch (LoginRequest.ErrorCode)
            {
                case "LoginFailed":
                    WriteLine("            <p class=\"Warning\">");
                    Write(RalviRio.Mui.SR.LoginFailed);
                    WriteLine("            </p>");
                    break;
                case "LoginFailedInitCred":
                    WriteLine("            <p class=\"Warning\">");
                    Write(RalviRio.Mui.SR.LoginFailedInitCred);
                    WriteLine("            </p>");
                    break;
                case "LoginIncomplete":
                    WriteLine("            <p class=\"Warning\">");
                    Write(RalviRio.Mui.SR.LoginIncomplete);
                    WriteLine("            </p>");
                    break;
            }
            WriteLine("        </td>    </tr>    <tr>        <td class=\"FieldBox\">            <p>");
            Write(RalviRio.Mui.SR.LoginUserName);
            WriteLine("            </p>");
            Write(LoginRequest.UserName);
            WriteLine("        </td>    </tr>    <tr>        <td class=\"FieldBox\">            <p>");
            Write(RalviRio.Mui.SR.LoginPassword);
            // The submit button carries autofocus, so it is the focused element when the page
            // loads.
            WriteLine("            </p>        </td>    </tr>    <tr>        <td><input autofocus=\"autofocus\" type=\"submit\" value=\"");
            Write(RalviRio.Mui.SR.LoginLogin);
            WriteLine("\" class=\"FieldCell\" /></td>    </tr></table>");
        }
    }
}
