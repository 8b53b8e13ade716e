<%@ Page Language="C#" AutoEventWireup="true" CodeFile="AjaxShiftRequtionpage.aspx.cs" Inherits="Transactions_AjaxShiftRequtionpage" %>
<form id="form1" runat="server"></form>
