<%@ Page Language="C#" MasterPageFile="~/Views/Shared/Site.Master" Inherits="System.Web.Mvc.ViewPage" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
<% bool eng = CLASS.MvcApplication.Eng; %>
<h3><%= eng ? "Register" : "Регистрация" %></h3>
<p><%= eng ? "Passwords need at least" : "Пароль не короче" %> <%= ViewData["PasswordLength"] %> <%= eng ? "characters." : "знаков." %></p>
<%= Html.ValidationSummary(true) %>
<% using (Html.BeginForm()) { %>
    <p><%= eng ? "User name" : "Имя" %>: <%= Html.TextBox("UserName") %> <%= Html.ValidationMessage("UserName") %></p>
    <p>E-mail: <%= Html.TextBox("Email") %></p>
    <p><%= eng ? "Password" : "Пароль" %>: <%= Html.Password("Password") %> <%= Html.ValidationMessage("Password") %></p>
    <p><%= eng ? "Confirm password" : "Пароль ещё раз" %>: <%= Html.Password("ConfirmPassword") %> <%= Html.ValidationMessage("ConfirmPassword") %></p>
    <input type="submit" value="<%= eng ? "Register" : "Зарегистрироваться" %>" />
<% } %>
</asp:Content>
