<%@ Page Language="C#" MasterPageFile="~/Views/Shared/Site.Master" Inherits="System.Web.Mvc.ViewPage" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
<% bool eng = CLASS.MvcApplication.Eng; %>
<h3><%= eng ? "Log on" : "Вход" %></h3>
<%= Html.ValidationSummary(true) %>
<% using (Html.BeginForm()) { %>
    <p><%= eng ? "User name" : "Имя" %>: <%= Html.TextBox("UserName") %> <%= Html.ValidationMessage("UserName") %></p>
    <p><%= eng ? "Password" : "Пароль" %>: <%= Html.Password("Password") %> <%= Html.ValidationMessage("Password") %></p>
    <p><%= Html.CheckBox("RememberMe") %> <%= eng ? "Remember me" : "Запомнить" %></p>
    <input type="submit" value="<%= eng ? "Log on" : "Войти" %>" />
<% } %>
<p><%= Html.ActionLink(eng ? "Register" : "Регистрация", "Register") %></p>
</asp:Content>
