<%@ WebService Class="FileService.Attach, FileService" %>
