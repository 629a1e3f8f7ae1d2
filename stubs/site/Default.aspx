<%-- Example site: an ASP.NET page for the stand-in of Internet Explorer to open and the web profiler to analyze. --%>
<%@ Page Language="C#" %>
<script runat="server">
	protected void Page_Load(object sender, EventArgs e)
	{
		if (!IsPostBack)
			ViewState["Visits"] = 0;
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
