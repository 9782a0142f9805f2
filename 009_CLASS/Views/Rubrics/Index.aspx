<%@ Page Language="C#" MasterPageFile="~/Views/Shared/Site.Master" Inherits="System.Web.Mvc.ViewPage" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
<% bool eng = CLASS.MvcApplication.Eng; %>
<h3><%= eng ? "Categories" : "Рубрики" %></h3>
<%= ViewData["html"] %>
</asp:Content>
