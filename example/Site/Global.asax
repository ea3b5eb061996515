<%@ Application Language="C#" %>
<%@ Import Namespace="System.IO" %>
<%@ Import Namespace="System.Reflection" %>
<%@ Import Namespace="System.Web.Hosting" %>
<%@ Import Namespace="VirtualTemplates" %>
<script runat="server">
    void Application_Start(object sender, EventArgs e)
    {
        string templatePath = Path.Combine(HttpRuntime.AppDomainAppPath, "..", "MappedTemplate");
        HostingEnvironment.RegisterVirtualPathProvider(new VirtualTemplateProvider(new MappedVirtualTemplate(templatePath)));
        HostingEnvironment.RegisterVirtualPathProvider(
            new VirtualTemplateProvider(new AssemblyVirtualTemplate(Assembly.Load("AssemblyTemplate"))));
        HandleVirtualFileModule.FileExtensions.Add(".css");
    }
</script>
