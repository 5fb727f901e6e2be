<%@ Page Language="C#" Inherits="Welririx.Billing.RefundCreditsContactSearchPage" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Stubs" %>
<html>
<body>
<form id="form1" runat="server">
  <wx:GroupArea id="GroupArea1" runat="server" Caption="Search Contacts">
    <wx:EditBox id="ebSearchLastName" runat="server" Caption="Last Name"/>
    <wx:EditBox id="ebSearchFirstName" runat="server" Caption="First Name"/>
    <wx:EditBox id="ebSearchCity" runat="server" Caption="City"/>
    <wx:EditBox id="ebSearchState" runat="server" Caption="State"/>
    <wx:EditBox id="ebSearchZip" runat="server" Caption="ZIP"/>
    <wx:EditBox id="ebcontactType" runat="server" Caption="Contact Type"/>
  </wx:GroupArea>
  <wx:Grid id="grdContacts" runat="server" Caption="Contacts" Binding="Contacts" OnSelect="OnClickSelectGrid" KeyColumn="ContactKey">
    <wx:GridColumn id="gcLastName" runat="server" Caption="Last Name" DataField="LastName"/>
    <wx:GridColumn id="gcFirstName" runat="server" Caption="First Name" DataField="FirstName"/>
    <wx:GridColumn id="gcMiddleName" runat="server" Caption="Middle Name" DataField="MiddleName"/>
    <wx:GridColumn id="gcContactType" runat="server" Caption="Contact Type" DataField="ContactType"/>
    <wx:GridColumn id="gcAddress1" runat="server" Caption="Address Line 1" DataField="AddressLine1"/>
    <wx:GridColumn id="gcAddress2" runat="server" Caption="Address Line 2" DataField="AddressLine2"/>
    <wx:GridColumn id="gcCity" runat="server" Caption="City" DataField="City"/>
    <wx:GridColumn id="gcState" runat="server" Caption="State" DataField="State"/>
    <wx:GridColumn id="gcZip" runat="server" Caption="ZIP" DataField="Zip"/>
    <wx:GridColumn id="gcCountry" runat="server" Caption="Country" DataField="Country"/>
    <wx:GridColumn id="gcContactKey" runat="server" Caption="Contact Key" DataField="ContactKey" HideAlways="true"/>
    <wx:GridColumn id="gcIdentity" runat="server" Caption="Identity Key" DataField="IdentityKey" HideAlways="true"/>
  </wx:Grid>
  <wx:NavigationBar id="nbContactDetail" runat="server">
    <wx:Button id="btnSearch" runat="server" Text="Search" OnClick="PerformSearch"/>
    <wx:Button id="btnClear" runat="server" Text="Clear" OnClick="OnClickClearContactDetails"/>
    <wx:Button id="btnClose" runat="server" Text="Close" OnClick="DefaultCancelRule"/>
  </wx:NavigationBar>
</form>
</body>
</html>
