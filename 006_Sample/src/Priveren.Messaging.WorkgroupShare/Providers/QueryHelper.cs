/*
 * Builds parameterized ODBC INSERT, UPDATE, DELETE and SELECT commands for one table from column
 * descriptors and values that are collected before the command is requested. A caller creates the
 * subclass for the statement kind, calls AddParam and AddWhereParam, and then calls GetCommand.
 * GetCommand writes the SQL text with one "?" per value and adds the parameters in that same order
 * through SetCommandParameters. ODBC binds "?" markers by position, so the order in which fields
 * are added fixes both the placeholders and the parameters. The lists are declared in the base
 * class, but only the subclass constructors create them, so each subclass works only with the
 * lists it allocates.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Text;

namespace Priveren.Messaging.WorkgroupShare.Providers
{
    /// <summary>
    /// Base for the statement builders. It holds the table name, the provider source used to add
    /// and set parameters, and parallel lists whose entries at the same index belong together.
    /// </summary>
    internal abstract class QueryHelper
    {
        protected WgsProviderSource Source { get; set; }
        protected string TableName { get; set; }

        /// <summary>
        /// Columns for the statement body: the INSERT columns, the SET targets or the SELECT list.
        /// Values holds the matching values at the same indexes.
        /// </summary>
        protected List<QueryHelperField> Fields { get; set; }
        protected List<object> Values { get; set; }
        /// <summary>
        /// Condition columns. WhereComparer and WhereValues run parallel to this list, so entry i
        /// of all three forms one condition "[column] comparer ?".
        /// </summary>
        protected List<QueryHelperField> WhereFields { get; set; }

        /// <summary>
        /// The comparer text is written into the SQL as given, while the compared value is always
        /// bound as a parameter.
        /// </summary>
        protected List<string> WhereComparer { get; set; }
        protected List<object> WhereValues { get; set; }
        public QueryHelper(WgsProviderSource Source, string TableName)
        {
            this.Source = Source;
            this.TableName = TableName;
        }

        /// <summary>
        /// Subclasses build the SQL text and return a command that has its parameters added but no
        /// connection. Callers set Connection and dispose the command.
        /// </summary>
        public abstract OdbcCommand GetCommand();

        /// <summary>
        /// Add a field and value pair to the list of fields for the SQL request
        /// </summary>
        public virtual void AddParam(QueryHelperField Field, object value = null)
        {
            // Fields and Values grow together, so index i in one always matches index i in the
            // other. A null value is stored as an entry like any other.
            Fields.Add(Field);

            Values.Add(value);
        }

        public virtual void AddWhereParam(QueryHelperField Field, object Value, string Comparer = "=")
        {
            // The three Where lists are appended together so that they stay aligned for
            // GetCommand.
            WhereFields.Add(Field);
            WhereComparer.Add(Comparer);
            WhereValues.Add(Value);
        }


        /// <summary>
        /// Appends one parameter per field and sets its value. IndexOffset is the number of
        /// parameters already on the command, so each value lands at its absolute position; for
        /// example, an UPDATE with 3 SET fields gives the first WHERE value index 3.
        /// </summary>
        protected void SetCommandParameters(OdbcCommand Cmd, List<QueryHelperField> Fields, List<object> Values, int IndexOffset = 0)
        {

            int index = 0;
            for (int i = 0; i < Fields.Count; i++)
            {

                index = i + IndexOffset;
                // The add must come before the set, because the value is addressed by the position
                // this add creates.
                Source.AddParameter(Cmd, Fields[i].Name, Fields[i].OdbcType);
                Source.SetOptionalParameter(Cmd, index, Values[i]);
            }
        }
    }

    /// <summary>
    /// Builds an INSERT with an optional raw clause placed between the column list and VALUES. It
    /// allocates no WHERE lists.
    /// </summary>
    internal class QueryHelperInsert : QueryHelper
    {
        /// <summary>
        /// Output is SQL text inserted as given; for example, "Output INSERTED.Id" makes the
        /// statement return the new row's Id.
        /// </summary>
        public QueryHelperInsert(WgsProviderSource Source, string TableName, string Output = null)
            : base(Source, TableName)
        {
            this.Output = Output;
            Fields = new List<QueryHelperField>();
            Values = new List<object>();
        }

        private string Output { get; set; }

        /// <summary>
        /// Add a field and value pair to the list of fields for the SQL request
        /// </summary>
        public override void AddParam(QueryHelperField Field, object value)
        {
            base.AddParam(Field, value);
        }

        // No Where clause needed
        public override void AddWhereParam(QueryHelperField Field, object value, string comparer = "=")
        {
            // An insert has no conditions, so any WHERE parameter is rejected.
            throw new NotImplementedException();
        }

        public override OdbcCommand GetCommand()
        {
            // For fields A and B and Output "X", the text becomes "Insert into T([A], [B]) X
            // values(?, ?)".
            StringBuilder sb = new StringBuilder();
            sb.Append("Insert into " + TableName);
            // Build column list
            sb.Append('(');

            int index;
            for (index = 0; index < Fields.Count; index++)
            {
                if (index != 0)
                    sb.AppendFormat(", [{0}]", Fields[index].Name);
                else
                    sb.AppendFormat("[{0}]", Fields[index].Name);
            }

            sb.Append(") ");

            // output
            if (Output != null)
                sb.Append(Output);

            // build values list
            sb.Append(" values(");

            // Writes one "?" per field, in the same order as the column list, so positional
            // binding pairs each value with its column.
            for (index = 0; index < Fields.Count; index++)
            {
                if (index != 0)
                    sb.Append(", ?");
                else
                    sb.Append("?");
            }
            sb.Append(')');

            OdbcCommand cmd = new OdbcCommand(sb.ToString());
            // No offset is needed, because the insert has only body parameters.
            SetCommandParameters(cmd, Fields, Values);

            return cmd;
        }


    }

    /// <summary>
    /// Builds UPDATE ... SET ... WHERE. It is the only builder that allocates all five lists.
    /// </summary>
    internal class QueryHelperUpdate : QueryHelper
    {
        public QueryHelperUpdate(WgsProviderSource Source, string TableName) : base(Source, TableName)
        {
            Fields = new List<QueryHelperField>();
            Values = new List<object>();

            WhereFields = new List<QueryHelperField>();
            WhereComparer = new List<string>();
            WhereValues = new List<object>();

        }

        /// <summary>
        /// Add a field and value pair to the list of fields that we want to update for the SQL request
        /// </summary>
        public override void AddParam(QueryHelperField Field, object value)
        {
            base.AddParam(Field, value);
        }
        
        /// <summary>
        /// Return a SQL command with fields specified in the SQL update fields and with all the parameters initalized
        /// </summary>
        public override OdbcCommand GetCommand()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("UPDATE " + TableName);
            // SET items come first in the text, so their parameters must be added first, whatever
            // order the callers used for AddParam and AddWhereParam.
            sb.Append(" SET ");

            int index;
            // build fields and parameters section
            for (index = 0; index < Fields.Count; index++)
            {
                if (index != 0)
                    sb.AppendFormat(", [{0}] = ?", Fields[index].Name);
                else
                    sb.AppendFormat("[{0}] = ?", Fields[index].Name);
            }

            // build Where clause
            sb.Append(" WHERE");
            // " WHERE" is always written, so at least one condition must be added before
            // GetCommand. The conditions are joined with AND.
            for (index = 0; index < WhereFields.Count; index++)
            {
                if(index > 0)
                    sb.Append(" AND");
                sb.AppendFormat(" [{0}] {1} ?", WhereFields[index].Name, WhereComparer[index]);

            }
            // Create command and add parameters
            OdbcCommand Cmd = new OdbcCommand(sb.ToString());
            SetCommandParameters(Cmd, Fields, Values);
            // WHERE parameters follow the SET parameters, so their positions start at
            // Fields.Count.
            SetCommandParameters(Cmd, WhereFields, WhereValues, Fields.Count);

            return Cmd;
        }

    }

    /// <summary>
    /// Builds DELETE FROM ... WHERE. Only the Where lists exist, so body fields are rejected.
    /// </summary>
    internal class QueryHelperDelete : QueryHelper
    {
        public QueryHelperDelete(WgsProviderSource Source, string TableName)
            : base(Source, TableName)
        {
            WhereFields = new List<QueryHelperField>();
            WhereComparer = new List<string>();
            WhereValues = new List<object>();
        }

        public override void AddParam(QueryHelperField Field, object value = null)
        {
            throw new NotImplementedException();
        }

        public override OdbcCommand GetCommand()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("DELETE FROM " + TableName);

            // build Where clause
            sb.Append(" WHERE");
            int index;
            // WHERE is written even when there are no conditions, so callers add at least one. The
            // conditions are joined with AND.
            for (index = 0; index < WhereFields.Count; index++)
            {
                if (index > 0)
                    sb.Append(" AND");
                sb.AppendFormat(" [{0}] {1} ?", WhereFields[index].Name, WhereComparer[index]);

            }

            OdbcCommand cmd = new OdbcCommand(sb.ToString());
            // A delete has only condition parameters, so they start at position 0.
            SetCommandParameters(cmd, WhereFields, WhereValues, 0);

            return cmd;
        }

    }

    /// <summary>
    /// Builds SELECT columns FROM table, with optional raw join text and an optional WHERE. There
    /// is no Values list, because selected columns carry no values.
    /// </summary>
    internal class QueryHelperReader : QueryHelper 
    {

        public QueryHelperReader(WgsProviderSource Source, string TableName, string JoinClause = null) : base(Source, TableName)
        {
            Fields = new List<QueryHelperField>();
            WhereFields = new List<QueryHelperField>();
            WhereComparer = new List<string>();
            WhereValues = new List<object>();
            this.JoinClause = JoinClause;
        }

        /// <summary>
        /// Add a field to the list of fields to select for the SQL request
        /// </summary>
        public void AddParam(QueryHelperField Field)
        {
            // Only the column is recorded. The order of these calls fixes the column ordinal that
            // readers use afterwards.
            Fields.Add(Field);
        }

        /// <summary>
        /// This overload has the base signature but is declared without override. It applies when
        /// called on a QueryHelperReader reference, and it rejects the call because selected
        /// columns take no value.
        /// </summary>
        public void AddParam(QueryHelperField Field, object value = null)
        {
            throw new NotImplementedException("Not valid for QueryHelperReader");
        }


        private string JoinClause { get; set; }

        public override OdbcCommand GetCommand()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Select ");

            int index;
            // With no fields added, the text reads "Select  From T", so callers add at least one
            // column.
            for (index = 0; index < Fields.Count; index++)
            {
                // Do not add the "," for the first parameter
                if (index != 0)
                    sb.AppendFormat(", [{0}]", Fields[index].Name);
                else
                    sb.AppendFormat("[{0}]", Fields[index].Name);
            }

            sb.Append(" From " + TableName);

            // JoinClause is appended as raw text between the table name and the WHERE clause.
            if (JoinClause != null)
            {
                sb.Append(" " + JoinClause + " ");
            }
            // Unlike update and delete, WHERE is written only when conditions exist, so a select
            // without conditions returns every row.
            if (WhereFields.Count > 0)
            {
                sb.Append(" where");
                for (index = 0; index < WhereFields.Count; index++)
                {
                    if (index > 0)
                        sb.Append(" and");
                    sb.AppendFormat(" [{0}] {1} ?", WhereFields[index].Name, WhereComparer[index]);
                }
            }

            OdbcCommand Cmd = new OdbcCommand(sb.ToString());    // Create this command after the description of all the rows we want to select has been added
            // Only condition values become parameters. The selected columns are part of the text.
            SetCommandParameters(Cmd, WhereFields, WhereValues);

            return Cmd;
        }

    }
}
