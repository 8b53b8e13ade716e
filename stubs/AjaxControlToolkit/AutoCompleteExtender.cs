// Stand-in for AjaxControlToolkit's AutoCompleteExtender (AjaxControlToolkit.dll): own code, with the
// properties the pages' markup sets. It renders a <datalist> tied to the target text box and a small script
// that, after MinimumPrefixLength characters and a 1 s pause, POSTs {prefixText, count: 10} as JSON to
// ServicePath/ServiceMethod and lists the strings of the answer's "d" array.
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
        public int MinimumPrefixLength { get; set; } = 3;

        protected override void Render(HtmlTextWriter writer)
        {
            Control target = NamingContainer.FindControl(TargetControlID);
            if (target == null || !target.Visible) return;
            string list = ClientID + "_list";
            string url = ResolveUrl(ServicePath) + "/" + ServiceMethod;
            writer.Write("<datalist id=\"" + list + "\"></datalist><script type=\"text/javascript\">(function(){var t=document.getElementById('"
                + target.ClientID + "'),l=document.getElementById('" + list + "'),h;if(!t)return;t.setAttribute('list','" + list
                + "');t.setAttribute('autocomplete','off');t.addEventListener('input',function(){clearTimeout(h);var v=t.value;if(v.length<"
                + MinimumPrefixLength + ")return;h=setTimeout(function(){var x=new XMLHttpRequest();x.open('POST','"
                + HttpUtility.JavaScriptStringEncode(url) + "');x.setRequestHeader('Content-Type','application/json; charset=utf-8');"
                + "x.onload=function(){var d=[];try{d=JSON.parse(x.responseText).d||[];}catch(e){}l.innerHTML='';d.forEach(function(s){"
                + "var o=document.createElement('option');o.value=s;l.appendChild(o);});};x.send(JSON.stringify({prefixText:v,count:10}));},1000);});})();</script>");
        }
    }
}
