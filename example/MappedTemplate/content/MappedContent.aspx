<%@ Page Language="C#" %><p>Subfolder page of the mapped template at <%= Request.Path %></p>
