// Stand-in for AjaxControlToolkit's AutoCompleteExtender (AjaxControlToolkit.dll): own code, with the
// properties the pages' markup sets. It renders a <datalist> tied to the target text box and a small script
// that, after MinimumPrefixLength characters and CompletionInterval ms, POSTs {prefixText, count[, contextKey]}
// as JSON to ServicePath/ServiceMethod (or to a page method of the current page) and lists the strings of
// the answer's "d" array. Inner markup (e.g. <Animations>) is accepted and ignored.
using System.Web;
using System.Web.UI;

namespace AjaxControlToolkit
{
    [NonVisualControl]
    public class AutoCompleteExtender : Control
    {
        public string TargetControlID { get; set; } = "";
        public string ServiceMethod { get; set; } = "";
        public string ServicePath { get; set; } = "";
        public string ContextKey { get; set; } = "";
        public bool UseContextKey { get; set; }
        public int MinimumPrefixLength { get; set; } = 3;
        public int CompletionInterval { get; set; } = 1000;
        public int CompletionSetCount { get; set; } = 10;
        public bool EnableCaching { get; set; } = true;
        public bool FirstRowSelected { get; set; }
        public bool Enabled { get; set; } = true;
        public string BehaviorID { get; set; } = "";
        public string DelimiterCharacters { get; set; } = "";
        public bool ShowOnlyCurrentWordInCompletionListItem { get; set; }
        public string CompletionListCssClass { get; set; } = "";
        public string CompletionListItemCssClass { get; set; } = "";
        public string CompletionListHighlightedItemCssClass { get; set; } = "";
        public string CompletionListElementID { get; set; } = "";
        public string OnClientItemSelected { get; set; } = "";
        public string OnClientPopulating { get; set; } = "";
        public string OnClientPopulated { get; set; } = "";
        public string OnClientShowing { get; set; } = "";
        public string OnClientHiding { get; set; } = "";

        protected override void Render(HtmlTextWriter writer)
        {
            Control target = NamingContainer.FindControl(TargetControlID);
            if (!Enabled || target == null || !target.Visible || ServiceMethod == "") return;
            string list = ClientID + "_list";
            string url = (ServicePath != "" ? ResolveUrl(ServicePath) : Page.Request.Path) + "/" + ServiceMethod;
            string context = UseContextKey ? ",contextKey:'" + HttpUtility.JavaScriptStringEncode(ContextKey) + "'" : "";
            writer.Write("<datalist id=\"" + list + "\"></datalist><script type=\"text/javascript\">(function(){var t=document.getElementById('"
                + target.ClientID + "'),l=document.getElementById('" + list + "'),h;if(!t)return;t.setAttribute('list','" + list
                + "');t.setAttribute('autocomplete','off');t.addEventListener('input',function(){clearTimeout(h);var v=t.value;if(v.length<"
                + MinimumPrefixLength + ")return;h=setTimeout(function(){var x=new XMLHttpRequest();x.open('POST','"
                + HttpUtility.JavaScriptStringEncode(url) + "');x.setRequestHeader('Content-Type','application/json; charset=utf-8');"
                + "x.onload=function(){var d=[];try{d=JSON.parse(x.responseText).d||[];}catch(e){}l.innerHTML='';d.forEach(function(s){"
                + "var o=document.createElement('option');o.value=s;l.appendChild(o);});};x.send(JSON.stringify({prefixText:v,count:"
                + CompletionSetCount + context + "}));}," + CompletionInterval + ");});})();</script>");
        }
    }
}
