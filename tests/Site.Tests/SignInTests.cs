/*
 * Checks sign-in against the running site through SiteClient. A correct password lands on the
 * requested ReturnUrl, and a wrong one stays on the login page with its message. An anonymous
 * request is redirected to login, and the shift requisition page answers in XML for the signed-in
 * user's employee.
 */
using Xunit;

namespace Site.Tests;

[Collection("Site")]
public class SignInTests
{
    [Fact]
    public async Task SignInWithTheRightPasswordReturnsToTheAskedPage()
    {
        var client = new SiteClient();
        // LoginAsync puts the target in the login URL's ReturnUrl, and the client follows the
        // redirect after the postback, so Url holds the final path.
        await client.LoginAsync("admin", "admin123", "/Transactions/AjaxShiftRequtionpage.aspx");
        Assert.StartsWith("/Transactions/AjaxShiftRequtionpage.aspx", client.Url);
    }

    [Fact]
    public async Task AWrongPasswordIsRefusedWithAMessage()
    {
        var client = new SiteClient();
        string page = await client.LoginAsync("admin", "wrong");
        Assert.StartsWith("/Login.aspx", client.Url);
        Assert.Contains("The user name or password is not correct.", page);
    }

    [Fact]
    public async Task APageAskedForWithoutASessionIsSentToSignIn()
    {
        var client = new SiteClient();
        await client.GetAsync("/Reports/TA_UI_Report_MonthlyAttendance.aspx");
        // Redirects are followed automatically, so Url is the login page the site sent the client
        // to, not the report that was asked for.
        Assert.StartsWith("/Login.aspx?ReturnUrl=", client.Url);
    }

    [Fact]
    public async Task TheShiftRequisitionPageAnswersWithTheSignedInEmployeesDetails()
    {
        // INSERT IGNORE skips the row when code SR01 is already there from an earlier run, and the
        // SELECT below then finds its id either way.
        Db.Exec("INSERT IGNORE INTO TA_Employee (EmployeeCode, EmployeeName, SwipeCardNo, DesignationId, DepartmentId) VALUES ('SR01', 'Shift Requester', 'C-SR01', 1, 1)");
        var emp = Convert.ToInt32(Db.Scalar("SELECT EmpAutoID FROM TA_Employee WHERE EmployeeCode = 'SR01'"));
        var user = Db.AddUser("sr-user", 26, view: true, empAutoId: emp);
        var client = await SiteClient.SignedIn(user, "pass123");
        string xml = await client.GetAsync("/Transactions/AjaxShiftRequtionpage.aspx");
        Assert.Equal("text/xml", client.Last.Content.Headers.ContentType.MediaType);
        Assert.Contains("<EmployeeCode>SR01</EmployeeCode>", xml);
        Assert.Contains("<EmployeeName>Shift Requester</EmployeeName>", xml);
    }
}
