<%@ Page Language="C#" MasterPageFile="~/Views/Shared/Site.Master" Inherits="System.Web.Mvc.ViewPage" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
<% bool eng = CLASS.MvcApplication.Eng; %>
<% using (Html.BeginForm("Load", "Test", FormMethod.Post, new { enctype = "multipart/form-data" })) { %>
    <p><%= eng ? "CSV file with lines 'category;text':" : "CSV-файл со строками 'рубрика;текст':" %></p>
    <input type="file" name="uploadFile" />
    <input type="submit" value="<%= eng ? "Test" : "Тестировать" %>" />
<% } %>
<% if (ViewData["fname"] != null) { %>
    <p><%= eng ? "File" : "Файл" %>: <%= Html.Encode(ViewData["fname"]) %>, <%= eng ? "texts" : "текстов" %>: <%= ViewData["count"] %></p>
<% } %>
<% if (ViewData["percent"] != null) { %>
    <meta http-equiv="refresh" content="2" />
    <p><%= eng ? "Processed" : "Обработано" %> <%= ViewData["percent"] %>% <%= Html.ActionLink(eng ? "Break" : "Прервать", "Break", "Test") %></p>
<% } %>
<% if (ViewData["html"] != null) { %>
    <p><%= Html.ActionLink(eng ? "Download the result (CSV)" : "Скачать результат (CSV)", "GetResult", "Test") %></p>
    <%= ViewData["stat"] %>
    <h3><%= eng ? "Errors" : "Ошибки" %></h3>
    <%= ViewData["errstat"] %>
    <h3><%= eng ? "Texts" : "Тексты" %></h3>
    <%= ViewData["html"] %>
<% } %>
</asp:Content>
