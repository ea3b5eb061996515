<%@ Page Language="C#" %><p>Page of the mapped template at <%= Request.Path %></p>
