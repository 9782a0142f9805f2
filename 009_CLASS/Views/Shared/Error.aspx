<%@ Page Language="C#" MasterPageFile="~/Views/Shared/Site.Master" Inherits="System.Web.Mvc.ViewPage" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
<% bool eng = CLASS.MvcApplication.Eng; %>
<h3><%= eng ? "Sorry, an error occurred while processing your request." : "Ошибка при обработке запроса." %></h3>
<% var err = Model as System.Web.Mvc.HandleErrorInfo; if (err != null) { %><p><%= Html.Encode(err.Exception.Message) %></p><% } %>
</asp:Content>
