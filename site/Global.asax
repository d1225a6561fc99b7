<%@ Application Inherits="BelleRia.Base.Global" Language="C#" %>
