<%@ Page Language="C#" AutoEventWireup="true" CodeFile="Login.aspx.cs" Inherits="Login" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Sign in - Time and Attendance</title>
    <link rel="stylesheet" href="<%= ResolveUrl("~/lib/node_modules/bootstrap/dist/css/bootstrap.min.css") %>" />
</head>
<body>
    <form id="form1" runat="server" class="container" style="max-width: 360px; margin-top: 80px">
        <h3>Sign in</h3>
        <div class="form-group">
            <asp:Label ID="lblUserName" runat="server" AssociatedControlID="txtUserName" Text="User name" />
            <asp:TextBox ID="txtUserName" runat="server" CssClass="form-control" />
        </div>
        <div class="form-group">
            <asp:Label ID="lblPassword" runat="server" AssociatedControlID="txtPassword" Text="Password" />
            <asp:TextBox ID="txtPassword" runat="server" CssClass="form-control" TextMode="Password" />
        </div>
        <asp:Button ID="btnLogin" runat="server" Text="Sign in" CssClass="btn btn-primary" OnClick="btnLogin_Click" />
        <p><asp:Label ID="lblMessage" runat="server" CssClass="text-danger" /></p>
    </form>
</body>
</html>
