<%-- Example site: an ASP.NET page for the stand-in of Internet Explorer to open and the web profiler to analyze. --%>
<%@ Page Language="C#" %>
<%@ Import Namespace="System.Data" %>
<script runat="server">
	protected void Page_Load(object sender, EventArgs e)
	{
		if (!IsPostBack)
			ViewState["Visits"] = 0;
		// ?name=Ann keeps one more label in view state: two addresses give two trees to compare.
		if (Request.QueryString["name"] != null) {
			Label nameLabel = new Label();
			nameLabel.ID = "NameLabel";
			MainForm.Controls.Add(nameLabel);
			nameLabel.Text = Request.QueryString["name"];
		}
		// Entries for the cache viewer: a string and a DataSet.
		Cache["Greeting"] = GreetingLabel.Text;
		if (Cache["Customers"] == null) {
			DataSet customers = new DataSet();
			DataTable table = customers.Tables.Add("Customers");
			table.Columns.Add("Name");
			table.Columns.Add("City");
			table.Rows.Add("Ann", "Rome");
			table.Rows.Add("Bob", "Oslo");
			Cache["Customers"] = customers;
		}
	}

	protected void SendButton_Click(object sender, EventArgs e)
	{
		ViewState["Visits"] = (int)ViewState["Visits"] + 1;
		GreetingLabel.Text = "Hello " + NameTextBox.Text + ", visit " + ViewState["Visits"];
	}
</script>
<html>
<head><title>Example page</title></head>
<body>
	<form id="MainForm" runat="server">
		<asp:Label ID="GreetingLabel" runat="server" Text="Hello" />
		<asp:TextBox ID="NameTextBox" runat="server" />
		<asp:Button ID="SendButton" runat="server" Text="Send" OnClick="SendButton_Click" />
		<asp:Label ID="StaticLabel" runat="server" Text="No view state here" EnableViewState="false" />
	</form>
</body>
</html>
