<%@ Application Inherits="FenmeNex_Web.MvcApplication" Language="C#" %>
