<%@ Page Language="C#" MasterPageFile="~/Views/Shared/Site.Master" Inherits="System.Web.Mvc.ViewPage" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
<% bool eng = CLASS.MvcApplication.Eng; %>
<p><%= eng ? "Your password has been changed successfully." : "Пароль изменён." %></p>
</asp:Content>
