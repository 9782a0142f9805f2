<%@ Page Language="C#" MasterPageFile="~/Views/Shared/Site.Master" Inherits="System.Web.Mvc.ViewPage" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
<% bool eng = CLASS.MvcApplication.Eng; %>
<p><%= eng ? "Type a text: the categories follow as you type." : "Введите текст: рубрики обновляются по мере ввода." %></p>
<textarea id="text" rows="10" cols="100"></textarea>
<div id="result"></div>
<script type="text/javascript">
    var box = document.getElementById("text"), timer = null;
    function analyze() {
        var req = new XMLHttpRequest();
        req.open("POST", "<%= Url.Action("AnalyzeMin", "Home") %>");
        req.setRequestHeader("Content-Type", "application/x-www-form-urlencoded");
        req.onload = function () { document.getElementById("result").innerHTML = req.responseText; };
        req.send("text=" + encodeURIComponent(box.value));
    }
    box.oninput = function () { clearTimeout(timer); timer = setTimeout(analyze, 500); };
</script>
</asp:Content>
