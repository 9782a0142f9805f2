<%@ Page Language="C#" MasterPageFile="~/Views/Shared/Site.Master" Inherits="System.Web.Mvc.ViewPage" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
<% bool eng = CLASS.MvcApplication.Eng; %>
<% using (Html.BeginForm("Analyze", "Home", FormMethod.Post)) { %>
    <p><%= eng ? "Text to classify:" : "Текст для классификации:" %></p>
    <textarea name="text" rows="12" cols="100"><%= Html.Encode(ViewData["Text"]) %></textarea><br />
    <input type="submit" value="<%= eng ? "Classify" : "Классифицировать" %>" />
<% } %>
<% using (Html.BeginForm("FileUpload", "Home", FormMethod.Post, new { enctype = "multipart/form-data" })) { %>
    <p><%= eng ? "Or classify a file (txt, docx, pdf, html, ...):" : "Или классифицировать файл (txt, docx, pdf, html, ...):" %></p>
    <input type="file" name="uploadFile" />
    <input type="submit" value="<%= eng ? "Upload and classify" : "Загрузить и классифицировать" %>" />
<% } %>
</asp:Content>
