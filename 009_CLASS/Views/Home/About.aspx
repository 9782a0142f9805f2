<%@ Page Language="C#" MasterPageFile="~/Views/Shared/Site.Master" Inherits="System.Web.Mvc.ViewPage" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
<% bool eng = CLASS.MvcApplication.Eng; %>
<p><%= eng ? "The classifier learns categories from example texts (the rubric of each text is given) and puts a new text into the categories whose terms and term bigrams it shares, ranked by their weight."
    : "Классификатор обучается на примерах текстов с заданными рубриками и относит новый текст к рубрикам, с которыми у него общие термы и биграммы термов, упорядочивая их по рангу." %></p>
<p><%= eng ? "Version" : "Версия" %> <%= CLASS.EngineService.Version %></p>
</asp:Content>
