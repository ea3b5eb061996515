<%@ Page Language="C#" ContentType="text/plain" %>
<%@ Import Namespace="System.Web.Hosting" %>
<% foreach (VirtualFileBase entry in HostingEnvironment.VirtualPathProvider.GetDirectory(Request.QueryString["dir"] ?? "~/").Children)
       Response.Write(entry.VirtualPath + "\n"); %>
