/*
 * Lists accounts eligible for a refund in a to-do grid and opens a refund-management applet for
 * one selected account. SetDefaultValues registers the account collection component that
 * LoadRefundEligibleAccounts later fetches by id, and CleanUpStateSettings removes it along with
 * the saved grid id. Setting up or reloading the grid loads a DataTablePager of eligible accounts,
 * adds four decimal columns and fills them for each row from CalculateRefundAvailableCredits. The
 * AfterPage handler repeats that filling on every page change. Clicking the action saves the grid
 * id in state, so OnCloseRefundCreditsPopup can find the same grid and reload it when the child
 * applet closes.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Welririx.Core;
using Welririx.Core.Data.Paging;
using Welririx.Core.Business;
using Welririx.Core.AccessControl;

namespace Welririx.Billing
{
    /// <summary>
    /// Summary description for EligibleForRefundAccountsListApplet.
    /// </summary>
    public class EligibleForRefundAccountsListApplet : VisualApplet, IToDoList
    {
        #region Data/Object/String Access
        private const string m_REFUNDCREDITSRUNCOLLECTIONMoniker = "Welririx.Billing.RefundCreditsRunCollection";
        private const string m_AccountCollectionMoniker = "Welririx.Billing.AccountCollection";
        private const string m_REFUNDCREDITSRUNMoniker = "Welririx.Billing.RefundCreditsRun";
        /// <summary>
        /// Applet opened by OnClickRefundAccountsList with the selected account's AccountKey as its
        /// only argument.
        /// </summary>
        private const string m_MANAGEREFUNDCREDITSAPPLETMoniker = "Welririx.Billing.ManageRefundCreditsApplet";
        private const string m_ACCOUNTINFOVIEWERAPPLET = "Welririx.Billing.AccountInformationViewerApplet";
        /// <summary>
        /// Serves both as the grid's ID in DefineGrid and as the state key under which the clicked
        /// grid id is saved and later read back.
        /// </summary>
        private const string m_SVGRIDID = "grdRefundAccountsList";
        private const string m_AccountCollection = "AccountCollection";

        /// <summary>
        /// Codes passed into new Result instances to tell failures apart: NULLComponent for a
        /// missing saved grid id, FAILEDLoad for message errors, NOTFOUNDControl for a missing grid
        /// state.
        /// </summary>
        public struct ResultCodesApplet
        {
            public static long NULLComponent = 0L;
            public static long FAILEDLoad = 1L;
            public static long NOTFOUNDControl = 2L;
            public static long FAILEDOperation = 3L;
        }
        #endregion Data/Object/String Access

        #region Private methods

        /// <summary>
        /// Removes component from the component list and clears state variable values.
        /// </summary>
        protected override void CleanUpStateSettings()
        {
            // Base cleanup runs first, then the collection added in SetDefaultValues is removed
            // and the saved grid id is cleared, so a later session starts without stale state.
            base.CleanUpStateSettings();
            this.CompList.RemoveByID(m_AccountCollection);

            ClearStateValue(m_SVGRIDID);
        }

        /// <summary>
        /// Loads collections.
        /// </summary>
        /// <returns></returns>
        protected override Result SetDefaultValues()
        {
            // Results are combined with +, so later IsSuccess checks reflect every earlier step.
            Result result = Result.Success;
            result = result + base.SetDefaultValues();

            // Registers the account collection under the id that LoadRefundEligibleAccounts looks
            // up; that lookup depends on this having run first.
            CompList.Add(m_AccountCollectionMoniker, m_AccountCollection);

            return result;
        }

        /// <summary>
        /// Returns the base class's load result with no extra work.
        /// </summary>
        protected override Result InitialLoad()
        {
            Result result = Result.Success;
            result = result + base.InitialLoad();

            return result;
        }
        #endregion

        #region IToDoList Members
        /// <summary>
        /// Initializes todo list grid.
        /// </summary>
        /// <param name="p_grid"> Grid to be populated with data</param>
        /// <param name="p_user"> Current user</param>
        /// <param name="p_parameters">Parameters</param>
        /// <returns>Result</returns>
        public Result InitializeToDoListGrid(Grid p_grid, IAccessUser p_user, StringDictionary p_parameters)
        {
            Result result = Result.Success;
            // Columns are defined before data is loaded, and data is added only if every step
            // succeeded and a pager came back.
            result = result + DefineGrid(p_grid);
            DataTablePager eligibleRefundAccounts = null;
            result = result + LoadRefundEligibleAccounts(out eligibleRefundAccounts);
            if (result.IsSuccess && eligibleRefundAccounts != null)
            {
                p_grid.AddData(eligibleRefundAccounts);
            }
            return result;
        }

        /// <summary>
        /// Fetches eligible accounts from the registered collection, then on success hooks the
        /// pager's AfterPage event and fills the derived columns for the current page.
        /// </summary>
        private Result LoadRefundEligibleAccounts(out DataTablePager eligibleAccounts)
        {
            Result result = Result.Success;
            eligibleAccounts = null;
            // GetById expects the component registered by SetDefaultValues.
            IAccountCollection accColl = this.CompList.GetById<IAccountCollection>(m_AccountCollection);
            result = result + accColl.LoadRefundEligibleAccounts(ref eligibleAccounts);

            if(result.IsSuccess)
            {
                // Only the rows present now are filled here, so each later page gets its refund
                // figures recomputed by GridAfterPageEvent.
                eligibleAccounts.AfterPage += new EventHandler<PagerEventArgs>(this.GridAfterPageEvent);
                translateDataTablePagerColumns(eligibleAccounts);
            }

            return result;
        }

        /// <summary>
        /// Runs after the pager moves to another page and recomputes the refund figures for the
        /// rows now loaded.
        /// </summary>
        private void GridAfterPageEvent(object sender, PagerEventArgs e)
        {
            DataTablePager pager = e.Pager as DataTablePager;
            translateDataTablePagerColumns(pager);
        }

        /// <summary>
        /// This function prepares the DataTablePager for loading data in the Grid
        /// </summary>
        /// <param name="dataTablePager"></param>
        /// <returns></returns>
        private Result translateDataTablePagerColumns(DataTablePager dataTablePager)
        {
            Result result = Result.Success;

            // Columns are added before rows are filled because PreparePagedDataForGrid writes into
            // them by name.
            AddDerivedColumns(dataTablePager);

            // One CalculateRefundAvailableCredits call per row, so cost grows with page size;
            // failures accumulate and do not stop the loop.
            for (int i = 0; i < dataTablePager.Rows.Count; i++)
            {
                result = result + PreparePagedDataForGrid(dataTablePager.Rows[i]);
            }

            // AcceptChanges marks the filled rows as unchanged only when every row succeeded;
            // otherwise the rows keep their modified state.
            if (result.IsSuccess)
            {
                dataTablePager.AcceptChanges();
            }
            return result;
        }

        /// <summary>
        /// Adding a column in DataTablePager
        /// </summary>
        /// <param name="dataTablePager"></param>
        private static void AddDerivedColumns(DataTablePager dataTablePager)
        {
            // Each column is added only when missing, so repeated calls on the same pager, as on
            // every page change, do not fail on duplicate names.
            if (dataTablePager.Columns.IndexOf("Overpayment") < 0)
            {
                dataTablePager.Columns.Add(new DataColumn("Overpayment", typeof(decimal)));
            }
            if (dataTablePager.Columns.IndexOf("DepositCharge") < 0)
            {
                dataTablePager.Columns.Add(new DataColumn("DepositCharge", typeof(decimal)));
            }
            if (dataTablePager.Columns.IndexOf("CreditAdjustment") < 0)
            {
                dataTablePager.Columns.Add(new DataColumn("CreditAdjustment", typeof(decimal)));
            }
            if (dataTablePager.Columns.IndexOf("RefundAmount") < 0)
            {
                dataTablePager.Columns.Add(new DataColumn("RefundAmount", typeof(decimal)));
            }            
        }

        private Result PreparePagedDataForGrid(DataRow dr)
        {
            Result result = Result.Success;

            decimal overpayment = NullDefault.DecimalDefault;
            decimal depositCharge = NullDefault.DecimalDefault;
            decimal creditAdjustment = NullDefault.DecimalDefault;
            decimal refundAmount = NullDefault.DecimalDefault;

            // The row's AccountKey drives the calculation; the four values are written only when
            // it succeeds, else the row is left as it was and the failure is returned.
            int accountKey = Converter.CastToInt(dr["AccountKey"]);

            result = result + CalculateRefundAvailableCredits(accountKey, out overpayment, out depositCharge, out creditAdjustment, out refundAmount);

            if (result.IsSuccess)
            {
                dr["Overpayment"] = overpayment;
                dr["DepositCharge"] = depositCharge;
                dr["CreditAdjustment"] = creditAdjustment;
                dr["RefundAmount"] = refundAmount;
            }

            return result;
        }

        /// <summary>
        /// Method for OnValidate event
        /// </summary>
        /// <returns></returns>
        public Result OnValidate()
        {
            // Performs no checks and always returns success.
            Result result = Result.Success;

            return result;
        }

        /// <summary>
        /// Populate action commands.
        /// </summary>
        /// <param name="p_commands">List of commands</param>
        /// <returns>Result</returns>
        public Result PopulateToDoListActionCommands(MenuCommandCollection p_commands)
        {
            Result result = Result.Success;

            // A single command; its second argument names OnClickRefundAccountsList below.
            p_commands.Add(new MenuCommand("Refund Account", "OnClickRefundAccountsList"));

            return result;
        }

        /// <summary>
        /// Updates grid from state related data.
        /// </summary>
        /// <param name="p_gridId">Grid id</param>
        /// <param name="p_gsState">Grid state</param>
        /// <param name="p_user">Access user</param>
        /// <param name="p_parameters">Parameters</param>
        /// <returns>Result</returns>
        public Result UpdateToDoListGrid(string p_gridId, GridState p_gsState, IAccessUser p_user, StringDictionary p_parameters)
        {
            Result result = Result.Success;

            DataTablePager eligibleRefundAccounts = null;
            // Reloads data into the existing grid state without redefining columns, unlike
            // InitializeToDoListGrid.
            result = result + LoadRefundEligibleAccounts(out eligibleRefundAccounts);
       
            if (result.IsSuccess)
            {
                p_gsState.AddData(eligibleRefundAccounts);
            }
           
            return result;
        }

        /// <summary>
        /// Calls RefundCreditsAccounts popup.
        /// </summary>
        /// <param name="p_sGridId">Grid Id</param>
        /// <returns></returns>
        public Result OnClickRefundAccountsList(string p_sGridId)
        {
            Result result = Result.Success;

            // Saved before anything else so OnCloseRefundCreditsPopup can locate this grid when
            // the child applet closes.
            SaveStateValue(m_SVGRIDID, p_sGridId);

            GridState gsRefundAccountsList = this.GetControlValueContaining(p_sGridId) as GridState;
            if (gsRefundAccountsList != null)
            {
                // Exactly one row must be selected: the grid allows multiselect, so zero rows and
                // two or more rows each get their own warning instead of opening the applet.
                if (gsRefundAccountsList.SelectedRows.Count == 1)
                {
                    // The hidden AccountKey cell of the selected row becomes the child applet's
                    // argument, and OnCloseRefundCreditsPopup is registered to run on close.
                    result = result + CallChildApplet(
                        m_MANAGEREFUNDCREDITSAPPLETMoniker,
                        new EventDelegate(OnCloseRefundCreditsPopup),
                        new object[] { Converter.CastToInt(gsRefundAccountsList.SelectedRows[0].Cells["AccountKey"].Value) }
                    );
                }
                else if (gsRefundAccountsList.SelectedRows.Count == 0)
                {
                    result = result + DisplayMessage("InvalidSelectionForRefund");
                }
                else
                {
                    result = result + DisplayMessage("MultipleSelectionForRefund");
                }
            }
            else
            {
                result = result + new Result(this, ResultCodesApplet.NOTFOUNDControl, ResultSeverity.Error, "Could not find grid state in OnClickRefundAccountsList().");
            }

            return result;
        }

        /// <summary>
        /// Closes RefundCreditsAccounts popup
        /// </summary>
        /// <param name="p_objParams">Applet Parameters</param>
        /// <returns>Result</returns>
        public Result OnCloseRefundCreditsPopup(params object[] p_objParams)
        {
            Result result = Result.Success;

            // Reads the grid id saved by OnClickRefundAccountsList; if it is still the default
            // string, an error result is returned instead of a reload.
            string refundAccountsListGridId = Converter.CastToString(GetStateValue(m_SVGRIDID));
            if (refundAccountsListGridId != NullDefault.StringDefault)
            {
                object grid = GetControlValueContaining(refundAccountsListGridId);
                // If no control matches the saved id, nothing is reloaded and the result stays
                // successful.
                if (grid != null)
                {
                    DataTablePager eligibleRefundAccounts = null;
                    result = result + LoadRefundEligibleAccounts(out eligibleRefundAccounts);
                                        
                    GridState gridState = grid as GridState;

                    if (result.IsSuccess)
                    {
                        result = result + gridState.AddData(eligibleRefundAccounts);
                    }
                }
            }
            else
            {
                result = result + new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, "Reviewed Refunds State component is null in ReloadToDoListGrid().");
            }

            return result;
        }
        #endregion IToDoList Members

        #region Private/Protected methods
        /// <summary>
        /// Defines grid.
        /// </summary>
        /// <param name="p_grid">Grid</param>
        /// <returns>Result</returns>
        private Result DefineGrid(Grid p_grid)
        {
            Result result = Result.Success;

            // The grid ID equals m_SVGRIDID, the same constant used as the state key for the saved
            // grid id.
            p_grid.ID = m_SVGRIDID;
            p_grid.Width = new System.Web.UI.WebControls.Unit(75, System.Web.UI.WebControls.UnitType.Pixel);
            p_grid.Columns.Clear();
            // Multiselect is on, though OnClickRefundAccountsList acts only when exactly one row
            // is selected.
            p_grid.MultiSelect = true;
            p_grid.KeyColumn = "AccountKey";

            GridColumn gc;

            string acKey = NullDefault.StringDefault;
            result = result + ServerApplication.Strings.LoadLocalString(ref acKey, this, "gcAccountKey");
            gc = new GridColumn("AccountKey", acKey);
            gc.DataType = DataType.INTEGER;
            gc.Format = EditBox.TextFormats.Numeric;
            // AccountKey stays in the grid while hidden because selection handling and the
            // account-number zoom read it.
            gc.HideAlways = true;            
            gc.SortProviderAs = "Account.AccountKey";
            p_grid.Columns.Add(gc);

            string acNumber = NullDefault.StringDefault;
            result = result + ServerApplication.Strings.LoadLocalString(ref acNumber, this, "gcAccountNumber");
            gc = new GridColumn("AccountNumber", acNumber);
            gc.DataType = DataType.ACCOUNT;
            // Zooming on an account number opens the account viewer applet, keyed by the row's
            // AccountKey.
            gc.Zoom = m_ACCOUNTINFOVIEWERAPPLET;
            gc.ZoomColumn = "AccountKey";
            gc.SortProviderAs = "Account.Number";            
            p_grid.Columns.Add(gc);

            string overpayment = NullDefault.StringDefault;
            result = result + ServerApplication.Strings.LoadLocalString(ref overpayment, this, "gcOverPayment");
            // The four money columns share one setup: decimal, two places, currency format, sorted
            // by the row values themselves rather than by a provider field.
            gc = new GridColumn("OverPayment", overpayment);
            gc.DataType = DataType.DECIMAL;
            gc.DecimalPlaces = 2;
            gc.Format = EditBox.TextFormats.Currency;
            gc.SortMethod = GridColumnSortMethod.SortRowsByColumnValue;
            p_grid.Columns.Add(gc);

            string depositCharge = NullDefault.StringDefault;
            result = result + ServerApplication.Strings.LoadLocalString(ref depositCharge, this, "gcDepositCharge");
            gc = new GridColumn("DepositCharge", depositCharge);
            gc.DataType = DataType.DECIMAL;
            gc.DecimalPlaces = 2;
            gc.Format = EditBox.TextFormats.Currency;
            gc.SortMethod = GridColumnSortMethod.SortRowsByColumnValue;
            p_grid.Columns.Add(gc);

            string creditAdjustment = NullDefault.StringDefault;
            result = result + ServerApplication.Strings.LoadLocalString(ref creditAdjustment, this, "gcCreditAdjustment");
            gc = new GridColumn("CreditAdjustment", creditAdjustment);
            gc.DataType = DataType.DECIMAL;
            gc.DecimalPlaces = 2;
            gc.Format = EditBox.TextFormats.Currency;
            gc.SortMethod = GridColumnSortMethod.SortRowsByColumnValue;
            p_grid.Columns.Add(gc);

            string refundAmount = NullDefault.StringDefault;
            result = result + ServerApplication.Strings.LoadLocalString(ref refundAmount, this, "gcRefundAmount");
            gc = new GridColumn("RefundAmount", refundAmount);
            gc.DataType = DataType.DECIMAL;
            gc.DecimalPlaces = 2;
            gc.Format = EditBox.TextFormats.Currency;
            gc.SortMethod = GridColumnSortMethod.SortRowsByColumnValue;
            p_grid.Columns.Add(gc);

            return result;
        }

        /// <summary>
        /// Calls AckMessageBox.
        /// </summary>
        /// <param name="p_strMsgID">Message Key</param>
        /// <returns>Success/Failure Result</returns>
        private Result DisplayMessage(string p_strMsgID)
        {
            // Loads the localized text for the given key, then shows it in a warning box; a
            // failure in either step adds a FAILEDLoad error to the result.
            Result result = Result.Success;

            string strMsg = NullDefault.StringDefault;
            result = result + ServerApplication.Strings.LoadLocalString(ref strMsg, this, p_strMsgID);//Resource File Call

            if (result.IsSuccess)
            {
                if (result.IsSuccess)
                {
                    result = result + OpenMessageBox(strMsg, CmdShowMessageBox.MessageBoxType.Warning);
                    
                }

                if (!result.IsSuccess)
                {
                    result = result + new Result(this, ResultCodesApplet.FAILEDLoad, ResultSeverity.Error, "Display Message failed in DisplayMessage().");
                }

            }
            else
            {
                result = result + new Result(this, ResultCodesApplet.FAILEDLoad, ResultSeverity.Error, "Unable to read resource file in DisplayMessage().");
            }

            return result;
        }

        /// <summary>
        /// Computes one account's refund figures from three account detail tables loaded in turn,
        /// each loaded only if the earlier steps succeeded.
        /// </summary>
        private Result CalculateRefundAvailableCredits (int accountKey, out decimal overpayment, out decimal depositCharge, out decimal creditAdjustment, out decimal refundAmount)
        {
            Result result = Result.Success;

            // Only AccountKey is set on the new component before the three detail lookups.
            IAccount acc = ServerApplication.NewComponent<IAccount>();
            acc.AccountKey = accountKey;

            overpayment = NullDefault.DecimalDefault;
            depositCharge = NullDefault.DecimalDefault;
            creditAdjustment = NullDefault.DecimalDefault;
            refundAmount = NullDefault.DecimalDefault;

            DataTable creditsTable = new DataTable();
            DataTable overpaymentsTable = new DataTable();
            DataTable depositChargeTable = new DataTable();
            // Sums count only rows whose BillingFamily equals the integer value of
            // BillingFamily.Utility or BillingFamily.CDR.
            string conditionFilter = string.Format(" BillingFamily = {0} OR BillingFamily = {1} ", Converter.CastToString(Converter.CastToInt(BillingFamily.Utility)), Converter.CastToString(Converter.CastToInt(BillingFamily.CDR)));

            result = result + acc.GetAccountCreditAdjustmentDetails(ref creditsTable);

            if (result.IsSuccess)
            {
                // A null or empty table leaves the value at its initial default; otherwise the
                // filtered AvailableAmount sum is taken.
                if (creditsTable != null && creditsTable.Rows.Count > NullDefault.IntDefault)
                {
                    creditAdjustment = SumDataTableColumn(creditsTable, "AvailableAmount", conditionFilter);
                    // Only a negative sum is kept and zero or positive becomes 0m, so -25.00 stays
                    // -25.00 while 10.00 becomes 0.
                    creditAdjustment = creditAdjustment < 0m ? creditAdjustment : 0m;
                }
            }

            if (result.IsSuccess)
            {
                result = result + acc.GetAccountOverPaymentsDetails(ref overpaymentsTable);
            }

            if (result.IsSuccess)
            {
                if (overpaymentsTable != null && overpaymentsTable.Rows.Count > NullDefault.IntDefault)
                {
                    overpayment = SumDataTableColumn(overpaymentsTable, "AvailableAmount", conditionFilter);
                    overpayment = overpayment < 0m ? overpayment : 0m;
                }
            }

            if (result.IsSuccess)
            {
                result = result + acc.GetAccountUnappliedDepositsDetails(ref depositChargeTable);
            }

            if (result.IsSuccess)
            {
                if (depositChargeTable != null && depositChargeTable.Rows.Count > NullDefault.IntDefault)
                {
                    // Deposits are summed from TransactionAmount rather than AvailableAmount, with
                    // the same filter and the same negative-only rule.
                    depositCharge = SumDataTableColumn(depositChargeTable, "TransactionAmount", conditionFilter);
                    depositCharge = depositCharge < 0m ? depositCharge : 0m;
                }
            }

            if (result.IsSuccess)
            {
                // The refund is the sum of the three parts; overpayment -40, deposit 0 and credit
                // -5 give -45.
                refundAmount = overpayment + depositCharge + creditAdjustment;               
            }           

            return result;
        }

        private decimal SumDataTableColumn (DataTable dataTable, string summationColumn, string conditionFilter)
        {
            decimal summation = NullDefault.DecimalDefault;

            // DataTable.Compute evaluates the Sum aggregate over rows matching the filter; the
            // result is turned into text and parsed, and if parsing fails TryParse leaves
            // summation at zero.
            object value = dataTable.Compute(string.Format("Sum( {0} )", summationColumn), conditionFilter);

            if (value != null)
            {
                decimal.TryParse(Converter.CastToString(value), out summation);
            }

            return summation;
        }
        #endregion
    }
}
