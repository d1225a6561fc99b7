<%@ Page Language="C#" %>
<!DOCTYPE html>
<html><head><meta charset="utf-8" /><title>登录超时</title></head>
<body><p>登录已超时，请重新登录。</p><p><a href="/">返回首页</a></p></body></html>
