<%@ Page Language="C#" %>
<%@ Import Namespace="CommonLibrary" %>
<%
    var upload = new CreateDirectory(this, true);
    var download = new CreateDirectory(this, false);
%>
<html><body><pre>
Today (Persian calendar): <%= new DateConvertor(DateTime.Now, false).ToFarsiDate(true) %>
Session folder name: <%= upload.DirectoryName %>
Upload BasePath: <%= upload.BasePath %>
Upload FullDirectory: <%= upload.FullDirectory %>
Download BasePath: <%= download.BasePath %>
Download FullDirectory: <%= download.FullDirectory %>
Session["UploadPath"]: <%= Session["UploadPath"] %>
Session["DownloadPath"]: <%= Session["DownloadPath"] %>
</pre></body></html>
