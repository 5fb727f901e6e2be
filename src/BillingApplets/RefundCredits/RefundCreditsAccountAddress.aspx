<%@ Page Language="C#" Inherits="Welririx.Billing.RefundCreditsAccountAddress" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Stubs" %>
<html>
<body>
<form id="form1" runat="server">
  <wx:GroupArea id="gaEscrow" runat="server" Caption="Refund Summary"/>
  <wx:GroupArea id="gaRefundedTo" runat="server" Caption="Refunded To">
    <wx:EditBox id="ebCustomerLastName" runat="server" Caption="Last Name"/>
    <wx:EditBox id="ebCustomerFirstName" runat="server" Caption="First Name"/>
    <wx:EditBox id="ebCustomerMI" runat="server" Caption="Middle Initial"/>
    <wx:EditBox id="ebContactType" runat="server" Caption="Contact Type"/>
    <wx:Button id="btnSearchContact" runat="server" Text="Search Contact" OnClick="OnSelectRefundedToPopup"/>
  </wx:GroupArea>
  <wx:GroupArea id="gaMailingAddress" runat="server" Caption="Mailing Address">
    <wx:EditBox id="ebMailingAddress1" runat="server" Caption="Address Line 1" Binding="RefundPayment.AddressLine1"/>
    <wx:EditBox id="ebMailingAddress2" runat="server" Caption="Address Line 2" Binding="RefundPayment.AddressLine2"/>
    <wx:EditBox id="ebCity" runat="server" Caption="City" Binding="RefundPayment.City"/>
    <wx:EditBox id="ebStateProvince" runat="server" Caption="State/Province" Binding="RefundPayment.State"/>
    <wx:EditBox id="ebZipPC" runat="server" Caption="ZIP/Postal Code" Binding="RefundPayment.ZIP"/>
    <wx:EditBox id="ebCountry" runat="server" Caption="Country" Binding="RefundPayment.Country"/>
  </wx:GroupArea>
  <wx:NavigationBar id="nbWizard" runat="server">
    <wx:Button id="btnPrevious" runat="server" Text="Previous" OnClick="OnClickPrevious"/>
    <wx:Button id="btnNext" runat="server" Text="Next" OnClick="OnClickNext"/>
  </wx:NavigationBar>
</form>
</body>
</html>
