<%@ Page Language="C#" %><p>Page of the assembly template at <%= Request.Path %></p>
