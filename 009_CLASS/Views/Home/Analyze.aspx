<%@ Page Language="C#" MasterPageFile="~/Views/Shared/Site.Master" Inherits="System.Web.Mvc.ViewPage" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
<% bool eng = CLASS.MvcApplication.Eng; %>
<h3><%= eng ? "Result" : "Результат" %></h3>
<%= ViewData["Result"] %>
<% if (ViewData["Detail"] != null) { %>
<h3><%= eng ? "Terms by category" : "Термы по рубрикам" %></h3>
<%= ViewData["Detail"] %>
<% } %>
<h3><%= eng ? "Text" : "Текст" %></h3>
<p><%= Html.Encode(ViewData["Text"]) %></p>
<p><%= Html.ActionLink(eng ? "Another text" : "Другой текст", "Index", "Home") %></p>
</asp:Content>
