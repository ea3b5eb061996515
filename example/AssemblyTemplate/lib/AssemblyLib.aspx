<%@ Page Language="C#" %><p>Subfolder page of the assembly template at <%= Request.Path %></p>
