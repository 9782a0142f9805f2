<%@ Page Language="C#" MasterPageFile="~/Views/Shared/Site.Master" Inherits="System.Web.Mvc.ViewPage" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
<% bool eng = CLASS.MvcApplication.Eng; %>
<h3><%= eng ? "Change password" : "Смена пароля" %></h3>
<p><%= eng ? "New passwords need at least" : "Новый пароль не короче" %> <%= ViewData["PasswordLength"] %> <%= eng ? "characters." : "знаков." %></p>
<%= Html.ValidationSummary(true) %>
<% using (Html.BeginForm()) { %>
    <p><%= eng ? "Current password" : "Текущий пароль" %>: <%= Html.Password("OldPassword") %> <%= Html.ValidationMessage("OldPassword") %></p>
    <p><%= eng ? "New password" : "Новый пароль" %>: <%= Html.Password("NewPassword") %> <%= Html.ValidationMessage("NewPassword") %></p>
    <p><%= eng ? "Confirm new password" : "Новый пароль ещё раз" %>: <%= Html.Password("ConfirmPassword") %> <%= Html.ValidationMessage("ConfirmPassword") %></p>
    <input type="submit" value="<%= eng ? "Change password" : "Сменить пароль" %>" />
<% } %>
</asp:Content>
