using System;
using System.Web;
using System.Web.UI;

namespace Base
{
    /// <summary>Base of the site's pages: a request without a signed-in user goes to sign in.</summary>
    public class BasePage : Page
    {
        protected virtual void Page_Load(object sender, EventArgs e)
        {
            if (Session["userGroup_Id"] == null)
                Response.Redirect("~/Login.aspx?ReturnUrl=" + Server.UrlEncode(Request.RawUrl));
        }

        /// <summary>
        /// Called on a page's first load; a session that lost the settings the pages read (date,
        /// time and language) is sent back to sign in.
        /// </summary>
        public void CheckPages(int pageId)
        {
            if (Session["Session_ActiveLanguage"] == null || Session["MDateFormat"] == null)
                Response.Redirect("~/Login.aspx?ReturnUrl=" + Server.UrlEncode(Request.RawUrl));
        }

        /// <summary>Shows a message to the user as an alert once the page has loaded.</summary>
        public void Message(string message)
        {
            ScriptManager.RegisterStartupScript(this, GetType(), "Message",
                "alert(" + HttpUtility.JavaScriptStringEncode(message, true) + ");", true);
        }
    }
}
