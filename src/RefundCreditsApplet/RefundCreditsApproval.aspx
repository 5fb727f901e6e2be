<%@ Page Language="C#" Inherits="Welririx.Billing.RefundCreditsApproval" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Stubs" %>
<html>
<body>
<form id="form1" runat="server">
  <wx:GroupArea id="gaRefundCreditsAccountAddress" runat="server" Caption="Approval">
    <wx:TextTemplate id="ttApproval" runat="server" Format="{0}">
      <wx:Label id="lblApproval" runat="server"/>
    </wx:TextTemplate>
  </wx:GroupArea>
  <wx:GroupArea id="GroupAreaComments" runat="server">
    <wx:HTMLComments id="hcRefundApprovalComments" runat="server" Caption="Comments"/>
  </wx:GroupArea>
  <wx:NavigationBar id="nvApproval" runat="server">
    <wx:Button id="btnSubmit" runat="server" Text="Submit" OnClick="OnClickFinalSubmit"/>
    <wx:Button id="btnSpacer" runat="server" Text=""/>
    <wx:Button id="btnClose" runat="server" Text="Close" OnClick="OnClickApprovalClose"/>
  </wx:NavigationBar>
</form>
</body>
</html>
