<%@ Application Inherits="CLASS.MvcApplication" Language="C#" %>
