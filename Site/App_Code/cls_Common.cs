using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.Web;

/// <summary>Helpers the pages share.</summary>
public class cls_Common
{
    /// <summary>Marks the page the user is on for this request; the master page highlights its menu entry.</summary>
    public void menu(string menuName, string pageId)
    {
        HttpContext.Current.Items["ActivePageId"] = pageId;
    }

    /// <summary>
    /// A date typed in the given format (a .NET pattern such as dd/MM/yyyy, or a picker pattern
    /// such as DD/MM/YYYY) as yyyy-MM-dd; empty when it does not parse.
    /// </summary>
    public string DateConvertion(string format, string date)
    {
        string pattern = Convert.ToString(format).Replace("DD", "dd").Replace("YYYY", "yyyy").Replace("YY", "yy");
        DateTime value;
        if (DateTime.TryParseExact(Convert.ToString(date).Trim(), pattern, CultureInfo.InvariantCulture, DateTimeStyles.None, out value))
            return value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        return string.Empty;
    }

    public string CurrentMonthStartDate()
    {
        return new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    }

    /// <summary>1 when the page is part of the licensed package of this installation, else 0.</summary>
    public int CheckPageExistsInLicense(int pageId)
    {
        Hashtable parameters = new Hashtable();
        parameters.Add("@PackageId", Convert.ToInt32(HttpContext.Current.Session["packageID"]));
        parameters.Add("@PageId", pageId);
        DataSet ds = GetReports.GetDataSet("Proc_TA_CheckPageExistsInLicense", parameters);
        return ds.Tables[0].Rows.Count > 0 ? 1 : 0;
    }
}
