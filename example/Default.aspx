<%@ Page Language="C#" %>
<%
    if (Request.QueryString["userId"] != null)
    {
        Session["userId"] = Request.QueryString["userId"];
    }
    Shop.Customer customer = new Shop.Customer();
    Shop.CustomerList customers = new Shop.CustomerList();
    customers.Add(customer);
%>
<html>
<body>
<p>Customer key: <%= customer.KeyFieldName %> of type <%= customer.KeyFieldType %>; <%= customers.Count %> customer in the list</p>
</body>
</html>
