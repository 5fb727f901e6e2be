namespace Welririx.Billing
{
	using System;
	using Welririx.Core;
	using Welririx.Core.Business;
	using Welririx.Core.Data;
	using Welririx.Core.PopupMessages;
	using Welririx.Core.Popups;
	using Welririx.Core.TransactionServer;
	using Welririx.Resources;
	using Welririx.UI.Web;
	using Welririx.UI.Web.Controls;
	using Welririx.Billing.BillingCommonApplet;

	/// <summary>
	/// Summary description for RefundCreditsContactSearchPopupApplet.
	/// 
	/// Used to select a Contact or Contacts for a various purposes.
	/// From a Contacts perspective, only the Name information
	/// at this point is considered: not e-mail nor addresses.
	/// </summary>
	public class RefundCreditsContactSearchPopupApplet : Welririx.UI.Web.ChildVisualApplet
	{
		#region Result Codes

		/// <summary>
		/// Result codes raised by this applet.
		/// </summary>
		public struct ResultCodesApplet
		{
			/// <summary>
			/// A required component was null.
			/// </summary>
			public static long NULLComponent;
		}

		#endregion Result Codes

		#region Component/Parameter Constants

		/// <summary>
		/// Contact collection moniker name.
		/// </summary>
		private const string m_CONTACTCOLLECTION = "Contacts";

		/// <summary>
		/// Resources Product Code.
		/// </summary>
		private const string m_RESOURCESProductFamily = "Resources";

		/// <summary>
		/// Contact Collection Moniker.
		/// </summary>
		private const string m_CONTACTSMoniker = "Welririx.Resources.ContactCollection";

		/// <summary>
		/// The contact search page.
		/// </summary>
		private const string m_PAGEURL = "/RefundCreditsContactSearchPage.aspx";

		/// <summary>
		/// Grid of contacts.
		/// </summary>
		private const string m_CONTACTSGrid = "grdContacts";

		/// <summary>
		/// Last name search criteria.
		/// </summary>
		private const string m_SEARCHLASTNAMEEditBox = "ebSearchLastName";

		/// <summary>
		/// First name search criteria.
		/// </summary>
		private const string m_SEARCHFIRSTNAMEEditBox = "ebSearchFirstName";

		/// <summary>
		/// City search criteria.
		/// </summary>
		private const string m_SEARCHCITYEditBox = "ebSearchCity";

		/// <summary>
		/// State search criteria.
		/// </summary>
		private const string m_SEARCHSTATEEditBox = "ebSearchState";

		/// <summary>
		/// Zip search criteria.
		/// </summary>
		private const string m_SEARCHZIPEditBox = "ebSearchZip";

		/// <summary>
		/// Contact Type search criteria.
		/// </summary>
		private const string m_SEARCHCONTACTTYPEEditBox = "ebcontactType";

		/// <summary>
		/// Effective Only search criteria.
		/// </summary>
		private const string m_EFFECTIVECHECKBox = "cbEffectiveOnly";

		/// <summary>
		/// Contact Search Modal Popup Modal Title.
		/// </summary>
		private const string m_CONTACTPOPUP = "ContactPopup";

		#endregion Component/Parameter Constants

		#region State Value Constants

		/// <summary>
		/// State Value Constant corresponding to Last Name
		/// </summary>
		private const string m_SVLASTNAME = "LastName";

		/// <summary>
		/// State Value Constant corresponding to First Name
		/// </summary>
		private const string m_SVFIRSTNAME = "FirstName";

		/// <summary>
		/// State Value Constant corresponding to City
		/// </summary>
		private const string m_SVCITY = "City";

		/// <summary>
		/// State Value Constant corresponding to State
		/// </summary>
		private const string m_SVSTATE = "State";

		/// <summary>
		/// State Value Constant corresponding to ZIp
		/// </summary>
		private const string m_SVZIP = "ZIP";

		/// <summary>
		/// State Value Constant corresponding to Contact Type
		/// </summary>
		private const string m_SVCONTACTTYPE = "ContactType";

		#endregion State Value Constants

		#region Popup Constants

		/// <summary>
		/// Popup window width.
		/// </summary>
		private const int m_WIDTH = 1030;
		/// <summary>
		/// Popup window height.
		/// </summary>
		private const int m_HEIGHT = 517;

		#endregion Popup Constants

		#region Overrides

		/// <summary>
		/// The aspx page implementing the Search/Select Contact view.
		/// </summary>
		protected override string PageUrl
		{
			// m_PAGEURL starts with a slash, so PagePath is expected without a trailing one. For
			// example, "/Billing" gives "/Billing/RefundCreditsContactSearchPage.aspx".
			get { return base.PagePath + m_PAGEURL; }
		}

		/// <summary>
		/// Clean up all the state values the applet will use abstract method
		/// </summary>
		protected override void CleanUpStateSettings()
		{
			// ensure applet statevalues are cleared before starting
			base.CleanUpStateSettings ();

			//Name /Address Information
			this.ClearStateValue(m_SVLASTNAME);
			// Every key written by InitView is cleared here. A new state value must be added both
			// here and there.
			this.ClearStateValue(m_SVFIRSTNAME);
			this.ClearStateValue(m_SVCITY);
			this.ClearStateValue(m_SVSTATE);
			this.ClearStateValue(m_SVZIP);
			this.ClearStateValue(m_SVCONTACTTYPE);
		}
		/// <summary>
		/// Sets the default collection objects
		/// </summary>
		/// <returns>Result class with success or failure</returns>

		protected override Result SetDefaultValues()
		{
			// Results accumulate with += rather than stopping early. The contact collection is
			// still created after a failed base call, and a missing component is reported as a
			// severe result instead of thrown.
			Result result = Result.Success;
			result += base.SetDefaultValues ();

			// The "as" cast also yields null when the created component does not implement
			// IContactCollection. That case is reported the same way as a null component.
			IContactCollection contactCollection = ServerApplication.NewComponent(m_CONTACTSMoniker, CurrentUser) as IContactCollection;
			if(contactCollection!= null)
			{
				// PerformSearch fetches the collection by this ID, so the two names must stay the
				// same.
				CompList.Add(contactCollection,m_CONTACTCOLLECTION);
			}
			else
			{
				result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Severe, "Contact object found null in SetDefaultValues().");
			}
			return result;
		}
		/// <summary>
		/// Set up the popup view for searching and selecting contacts.
		/// </summary>
		/// <returns>Result.Success or failure</returns> 
		protected override Result InitialLoad()
		{			
			Result result = Result.Success;
			// Order matters: SetCriteria copies the saved state into the edit boxes, and
			// PerformSearch then reads those boxes. Swapping them would search with the previous
			// contents.
			result += base.InitialLoad ();

			if (result.IsSuccess)
			{
				//Sets the criteria based on the state variables
				result += SetCriteria();					
			}

			if (result.IsSuccess)			
			{
				if(result.IsSuccess) 
				{
					result += PerformSearch(); //Performs search
				}
			}
			return (result);
		}
		#endregion Overrides


		#region Initialising

		/// <summary>
		/// Initialise the view
		/// </summary>
		/// <param name="p_sLastName"></param>
		/// <param name="p_sFirstName"></param>
		/// <param name="p_sCity"></param>
		/// <param name="p_sState"></param>
		/// <param name="p_sZip"></param>
		/// <param name="p_sContactType"></param>
		/// <returns>Result object</returns>
		public Result InitView(string p_sLastName, string p_sFirstName,string p_sCity,string p_sState,string p_sZip,string p_sContactType)
		{
			// The criteria are saved as state before the window opens, so InitialLoad can read
			// them on the popup's own request.
			Result result = Result.Success;

			// Save the state values so they can be used on the server side.
			// These save the state values and caused the page to be called.

			this.SaveStateValue (m_SVLASTNAME , p_sLastName);
			this.SaveStateValue (m_SVFIRSTNAME , p_sFirstName);
			this.SaveStateValue (m_SVCITY , p_sCity);
			this.SaveStateValue (m_SVSTATE , p_sState);
			this.SaveStateValue (m_SVZIP , p_sZip);
			this.SaveStateValue (m_SVCONTACTTYPE , p_sContactType);

			string strContactPopupMessage = NullDefault.StringDefault;
			// If no string table is available, the title falls back to the message ID itself,
			// "ContactPopup".
			result += LoadMessages(m_CONTACTPOPUP, out strContactPopupMessage);

			if (result.IsSuccess)
			{
				// The window opens only if loading the title succeeded.
				result += OpenModalWindow(this.PageUrl,m_WIDTH,600,strContactPopupMessage);
			}
			return result;
		}
		#endregion Initialising

		#region Room to Grow

		#endregion Room to Grow

		#region Methods

		/// <summary>
		/// Takes the search criteria to perform the search and populate the grid
		/// </summary>
		/// <returns>Result object</returns>
		public Result PerformSearch()
		{
			Result result = Result.Success;
			string sSearch = NullDefault.StringDefault;
			DBOperativeCollection opSet = new DBOperativeCollection();
			// FIND LAST NAME
			object loValue = GetControlValue(GetDecoratedName(m_SEARCHLASTNAMEEditBox));
			if (loValue != null)
			{
				sSearch = Converter.CastToString(loValue);
				// A blank or whitespace-only criterion adds no filter. The text is trimmed only
				// for this test and is passed to Like untrimmed.
				if (!(sSearch.Trim().Equals(NullDefault.StringDefault)))
				{
					opSet.Add(new IDOperativeByCommonID(m_RESOURCESProductFamily,"Contact.Identity.LastName",ComparisonOperator.Like,sSearch));
				}
			}
			//Removing the Historical
			DBOperativeCollection opSetIdentity = new DBOperativeCollection();
			// Both expiry conditions on the identity go into one nested collection so they are
			// evaluated as a group, apart from the name filters. The contact's own expire date is
			// handled the same way below.
			opSetIdentity.Add(new IDOperativeByCommonID(m_RESOURCESProductFamily,"Contact.Identity.ExpireDate",ComparisonOperator.NullDate,"null"));				
			// GetDateNow is read separately for the identity and the contact filters, so the two
			// "now" values can differ slightly.
			opSetIdentity.Add(new IDOperativeByCommonID(m_RESOURCESProductFamily,"Contact.Identity.ExpireDate",ComparisonOperator.GreaterThanOrEqualTo,ServerApplication.GetDateNow()));
			opSet.Add(new IDOpNestCollection(opSetIdentity,Concatinator.And,Concatinator.None));
			
			DBOperativeCollection opSetContact = new DBOperativeCollection();
			opSetContact.Add(new IDOperativeByCommonID(m_RESOURCESProductFamily,"Contact.ExpireDate",ComparisonOperator.NullDate,"null"));				
			opSetContact.Add(new IDOperativeByCommonID(m_RESOURCESProductFamily,"Contact.ExpireDate",ComparisonOperator.GreaterThanOrEqualTo,ServerApplication.GetDateNow()));
			opSet.Add(new IDOpNestCollection(opSetContact,Concatinator.And,Concatinator.None));

			// FIND FIRST NAME
			loValue = GetControlValue(GetDecoratedName(m_SEARCHFIRSTNAMEEditBox));
			if (loValue != null)
			{
				sSearch = Converter.CastToString(loValue);
				if (!(sSearch.Trim().Equals(NullDefault.StringDefault)))
				{
					opSet.Add(new IDOperativeByCommonID(m_RESOURCESProductFamily,"Contact.Identity.FirstName",ComparisonOperator.Like,sSearch));
				}
			}			

			// FIND CITY
			loValue = GetControlValue(GetDecoratedName(m_SEARCHCITYEditBox));
			if (loValue != null)
			{
				sSearch = Converter.CastToString(loValue);
				if (!(sSearch.Trim().Equals(NullDefault.StringDefault)))
				{
					opSet.Add(new IDOperativeByCommonID(m_RESOURCESProductFamily,"Contact.City",ComparisonOperator.Like,sSearch));
				}
			}

			// FIND STATE
			loValue = GetControlValue(GetDecoratedName(m_SEARCHSTATEEditBox));
			if (loValue != null)
			{
				sSearch = Converter.CastToString(loValue);
				if (!(sSearch.Trim().Equals(NullDefault.StringDefault)))
				{
					opSet.Add(new IDOperativeByCommonID(m_RESOURCESProductFamily,"Contact.State",ComparisonOperator.Like,sSearch));
				}
			}

			// FIND ZIP
			loValue = GetControlValue(GetDecoratedName(m_SEARCHZIPEditBox));
			if (loValue != null)
			{
				sSearch = Converter.CastToString(loValue);
				if (!(sSearch.Trim().Equals(NullDefault.StringDefault)))
				{
					opSet.Add(new IDOperativeByCommonID(m_RESOURCESProductFamily,"Contact.PostalCode",ComparisonOperator.Like,sSearch));
				}
			}

			//FIND CONTACTTYPE
			loValue = GetControlValue(GetDecoratedName(m_SEARCHCONTACTTYPEEditBox));
			if (loValue != null)
			{
				sSearch = Converter.CastToString(loValue);
				if (!(sSearch.Trim().Equals(NullDefault.StringDefault)))
				{
					opSet.Add(new IDOperativeByCommonID(m_RESOURCESProductFamily,"Contact.ContactType",ComparisonOperator.Like,sSearch));
				}
			}

			//Get the component
			IContactCollection contacts = CompList.GetByID(m_CONTACTCOLLECTION) as IContactCollection;
			result += contacts.Load(opSet);
			if(result.IsSuccess)
			{
				// The grid is refreshed only after the collection loaded successfully.
				result += LoadContactsGrid();
			}
			return result;
		}

		/// <summary>
		/// onclick event handler for grid row selection
		/// </summary>
		/// <returns>Result object</returns>
		public Result OnClickSelectGrid()
		{	
			Result result = Result.Success;
			// If there is no grid state or no row is selected, the popup stays open and Success is
			// returned.
			GridState gridState = GetControlValue(GetDecoratedName(m_CONTACTSGrid)) as GridState;
			if(gridState!=null)
			{
				if (gridState.SelectedRows.Count > 0) 
				{
					// The whole grid state, including SelectedRows, is passed back to the opener.
					result += CloseModalView(true,gridState);
				}
			}
			return (result);
		}

		/// <summary>
		/// Onclick event for clearing the stored search criterias
		/// </summary>
		/// <returns>Result object</returns>
		public Result OnClickClearContactDetails()
		{
			Result result = Result.Success;
			// Each box is reset only if the previous reset succeeded, so a failure leaves the
			// later boxes unchanged. Only the five name and address boxes are reset here; the
			// contact-type box keeps its value.
			result += SetControlValueContaining(GetDecoratedName(m_SEARCHLASTNAMEEditBox), NullDefault.StringDefault);
			
			if(result.IsSuccess)
			{
				result += SetControlValueContaining(GetDecoratedName(m_SEARCHFIRSTNAMEEditBox), NullDefault.StringDefault);
			}			
			if(result.IsSuccess)
			{
				result += SetControlValueContaining(GetDecoratedName(m_SEARCHCITYEditBox), NullDefault.StringDefault);
			}			
			if(result.IsSuccess)
			{
				result += SetControlValueContaining(GetDecoratedName(m_SEARCHSTATEEditBox), NullDefault.StringDefault);
			}
			if(result.IsSuccess)
			{
				result += SetControlValueContaining(GetDecoratedName(m_SEARCHZIPEditBox), NullDefault.StringDefault);
			}
			return result;
		}

		/// <summary>
		/// Sets the search criterias based on the state variables
		/// </summary>
		/// <returns></returns>
		private Result SetCriteria()
		{
			Result result = Result.Success;
			//Gets the parameters from the state variables and puts them in controls
			result += SetControlValueContaining(GetDecoratedName(m_SEARCHLASTNAMEEditBox), Converter.CastToString(GetStateValue(m_SVLASTNAME)));
			if(result.IsSuccess)
			{
				result += SetControlValueContaining(GetDecoratedName(m_SEARCHFIRSTNAMEEditBox), Converter.CastToString(GetStateValue(m_SVFIRSTNAME)));
			}
			if(result.IsSuccess)
			{
				result += SetControlValueContaining(GetDecoratedName(m_SEARCHCITYEditBox), Converter.CastToString(GetStateValue(m_SVCITY)));
			}
			if(result.IsSuccess)
			{
				result += SetControlValueContaining(GetDecoratedName(m_SEARCHSTATEEditBox), Converter.CastToString(GetStateValue(m_SVSTATE)));
			}
			if(result.IsSuccess)
			{
				result += SetControlValueContaining(GetDecoratedName(m_SEARCHZIPEditBox), Converter.CastToString(GetStateValue(m_SVZIP)));
			}
			if(result.IsSuccess)
			{
				result += SetControlValueContaining(GetDecoratedName(m_SEARCHCONTACTTYPEEditBox), Converter.CastToString(GetStateValue(m_SVCONTACTTYPE)));
			}
			return result;
		}

		/// <summary>
		/// Loads the contact grid based on the search parameters that were set
		/// </summary>
		/// <returns></returns>
		private Result LoadContactsGrid()
		{
			Result result = Result.Success;
			GridState gridState = GetControlValue(GetDecoratedName(m_CONTACTSGrid)) as GridState;
			
			if(gridState!=null)
			{
				// With no grid state this returns Success and nothing is refreshed.
				result += gridState.Refresh(true);
			}
			return result;
		}

		/// <summary>
		/// Loads the passed in messageid string
		/// </summary>
		/// <param name="p_sMsgId"></param>
		/// <param name="p_sMessage"></param>
		/// <param name="p_sParams"></param>
		/// <returns></returns>
		private Result LoadMessages(string p_sMsgId, out string p_sMessage, params string[] p_sParams)
		{
			Result result = Result.Success;
			// The ID is assigned first so it serves as the message when Strings is null.
			// LoadLocalString receives it by ref and can overwrite it.
			p_sMessage=p_sMsgId;
			if (ServerApplication.Strings != null)
			{
				result+=LoadLocalString(ref p_sMessage, p_sMsgId, p_sParams);
			}
			return result;
		}

		#endregion Methods
	}
}
