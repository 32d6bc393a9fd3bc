/*
 * Describes the database action to the host: the error codes its activities can raise, the order
 * of its four activities, and how saved markup from older releases is rewritten. UpgradeAML works
 * on one tag line at a time. It first adds a default session attribute to query and
 * stored-procedure tags that name no connection. It then passes the result through a
 * stored-procedure binder load and save. UpgradeAML3 parses markup older than 11.0.6 as XML, swaps
 * one error code in its ERRORLIST, and then hands over to the base class. Both methods keep the
 * text they had so far when a step fails.
 */
using AutoMate.Plugins.Database.Activities.Database;
using AutoMate.Plugins.Database.Binders.Database;
using AutoMate.Resources.Plugins.Database;
using System;
using System.Collections.Generic;
using System.Xml;

namespace AutoMate.Plugins.Database.Actions
{
    /// <summary>
    /// Establish and maintain connections with SQL databases. Execute queries and store procedures.
    /// </summary>
    [Action(Tag = "amdatabase", DefaultActivity = typeof(OpenSQLConnectionActivity))]
    [ActionMetadata(TitleResource = nameof(R.ActionTitleDatabase), DescriptionResource = nameof(R.ActionDescriptionDatabase1), HelpId = 1001700, KeywordsResource = nameof(R.KeywordsDatabase), Category = ActionCategory.DataConversionAndDatabase, LicenseId = "A64A1E95-7C1D-4AAB-88E2-4A2CB03B8D5C", ResourceClass = typeof(R))]
    public class DatabaseAction : ActionInfo
    {
        public override string CryptPassphrase => "please provide a connection string";

        /// <summary>
        /// Registers the error codes the database activities can raise, each paired with its
        /// localized message, after those the base class declares.
        /// </summary>
        public override void DeclareExceptions(IList<AutoMateException> exceptions)
        {
            base.DeclareExceptions(exceptions);

            exceptions.Add(new ActivityException(DatabaseError.QueryNotSupported, R.QueryNotSupported));
            exceptions.Add(new ActivityException(DatabaseError.ConnectionFailed, R.ConnectionFailed));
            exceptions.Add(new ActivityException(DatabaseError.OperationCancelled, R.OperationCancelled));
            exceptions.Add(new ActivityException(DatabaseError.COMNotInitialized, R.COMNotInitialized));
            exceptions.Add(new ActivityException(DatabaseError.SQLStatmentFailed, R.SQLStatmentFailed));
            exceptions.Add(new ActivityException(DatabaseError.QueryTimeOut, R.QueryTimeOut));
            exceptions.Add(new ActivityException(DatabaseError.CannotAccess, R.CannotAccess));
            exceptions.Add(new ActivityException(DatabaseError.DatasetNull, R.DatasetNull));
            exceptions.Add(new ActivityException(DatabaseError.AuthFailed, R.AuthFailed));
            exceptions.Add(new ActivityException(DatabaseError.CommandError, R.CommandError));
            exceptions.Add(new ActivityException(DatabaseError.TableNotExist, R.TableNotExist));
            exceptions.Add(new ActivityException(DatabaseError.ResourceLimit, R.ResourceLimit));
            exceptions.Add(new ActivityException(DatabaseError.TableInUse, R.TableInUse));
            exceptions.Add(new ActivityException(DatabaseError.PermissionDenied, R.PermissionDenied));
            exceptions.Add(new ActivityException(DatabaseError.ResourceLimit, R.MaxSession));
            exceptions.Add(new ActivityException(DatabaseError.Bufferfull, R.Bufferfull));
            exceptions.Add(new ActivityException(DatabaseError.UpdateCausedError, R.UpdateCausedError));
            exceptions.Add(new ActivityException(DatabaseError.DescryptionFail, R.DescryptionFail));
            exceptions.Add(new ActivityException(DatabaseError.VariableNotExist, R.VariableNotExist));
            exceptions.Add(new ActivityException(DatabaseError.FetchingError, R.FetchingError));
            exceptions.Add(new ActivityException(DatabaseError.SessionNotFound, R.SessionNotFound));
        }

        /// <summary>
        /// Returns the four activity types in this order: open, close, query, stored procedure.
        /// </summary>
        protected override Type[] GetActivityOrder()
        {
            return new[]
            {
                typeof(OpenSQLConnectionActivity),
                typeof(CloseSQLConnectionActivity),
                typeof(SQLQueryActivity),
                typeof(StoredProcedureActivity)
            };
        }

        #region AML Upgrade
        /// <summary>
        /// Define the parm we no more use here
        /// </summary>
        public const string ParmCacheAfer = "CACHEDAFTER"; //not used anymore
        public const string PSQLStatement = "SQLQUERY";
        /// <summary>
        /// Upgrade Top level AML string 
        /// </summary>
        /// <param name="strTagline"></param>
        /// <param name="MajorVersion"></param>
        /// <param name="MinorVersion"></param>
        /// <param name="ReleaseVersion"></param>
        /// <returns></returns>
        public override string UpgradeAML(string strTagline, int MajorVersion, int MinorVersion, int ReleaseVersion)
        {
            // strRet stays empty until a rewrite succeeds, and the final check falls back to the
            // original tag line when nothing was produced.
            string strRet = string.Empty;

            //check the sqlquery activity
            if (strTagline.Contains("AMSQLQUERY"))
            {
                // A query tag with no connection string, no predefined connection and no SESSION
                // text gets SESSION="DatabaseSession1" inserted after the tag name, so
                // '<AMSQLQUERY SQLQUERY="x">' becomes '<AMSQLQUERY SESSION="DatabaseSession1"
                // SQLQUERY="x">'. The tests search the whole line, so these words also count when
                // they appear inside an attribute value.
                if (!strTagline.Contains("CONNECTIONSTRING") && !strTagline.Contains("PREDEFINEDCONNECTION"))
                {//is os odbc
                    if (!strTagline.Contains("SESSION"))
                    {
                        strRet = strTagline.Replace("<AMSQLQUERY", "<AMSQLQUERY SESSION=\"DatabaseSession1\"");
                    }
                }
            }
            // Applies the same rule to stored-procedure tags, starting again from the original tag
            // line rather than from strRet.
            if (strTagline.Contains("AMSQLSTOREDPROC"))
            {
                if (!strTagline.Contains("CONNECTIONSTRING") && !strTagline.Contains("PREDEFINEDCONNECTION"))
                {//is os odbc
                    if (!strTagline.Contains("SESSION"))
                    {
                        strRet = strTagline.Replace("<AMSQLSTOREDPROC", "<AMSQLSTOREDPROC SESSION=\"DatabaseSession1\"");
                    }
                }
            }
            //Since version 10.5, storedproc binder create a new param for PREDEFINEDCONNECTION
            try
            {
                // Every tag line, not only stored-procedure ones, is loaded into a
                // StoredProcedureBinder and saved back, so the markup takes the form the binder
                // saves. ACTIVITY is then set from the parameter's activity id. Any failure here
                // is swallowed, and strRet keeps whatever it held before.
                StoredProcedureBinder scChange = new StoredProcedureBinder();
                AmlParam param = CreateParam(string.IsNullOrEmpty(strRet) ? strTagline : strRet);
                scChange.Load(param, null);
                scChange.Save(param, null);
                param.Set("ACTIVITY", param.ActivityId);
                strRet = param.Markup;

            }
            catch
            {
            }
            if (!string.IsNullOrEmpty(strRet))
            {
                return strRet;
            }
            return strTagline;
        }

        /// <summary>
        /// Markup from before 11.0.6 is parsed as XML and has 15909 in ERRORLIST replaced by 27218.
        /// A tag that fails to parse passes on untouched. Newer markup goes straight to the base
        /// upgrade.
        /// </summary>
        public override string UpgradeAML3(string strTagline, Version incomingVersion)
        {
            // Before 11.1, ODBC connection will be treated as property, so errors must change according.
            // This needs to be updated from version 10.5, but this breaks migration of WPF workspaces from before 11.0.6
            if (incomingVersion < new Version(11, 0, 6))
            {
                XmlDocument d = new XmlDocument();
                XmlElement root = null;
                try
                {
                    // The wrapper gives the fragment a single root, and the tag itself becomes its
                    // first child.
                    var markupWithRoot = $"<UpgradeNode>{strTagline}</UpgradeNode>";
                    d.LoadXml(markupWithRoot);
                    root = (XmlElement)d.SelectSingleNode("//UpgradeNode").FirstChild;
                }
                catch { }
                if (root != null)
                {
                    if (root.HasAttribute("ERRORLIST"))
                    {
                        var errorlist = root.GetAttribute("ERRORLIST");
                        if (errorlist.Contains("15909"))
                        {
                            // Replace works on the raw attribute text, so every occurrence of
                            // those five digits changes, while other codes in the list stay as
                            // they were.
                            root.Attributes["ERRORLIST"].Value = errorlist.Replace("15909" /*ERROR_RECORD_NOT_FOUND*/, "27218" /*RecordSetNotFound*/);
                        }
                    }
                    // Only that first child is written back, re-serialized by XmlDocument, so
                    // quoting or spacing can differ from the input even when no code changed.
                    strTagline = root.OuterXml;
                }
            }
            return base.UpgradeAML3(strTagline, incomingVersion);
        }
        #endregion
    }
}
