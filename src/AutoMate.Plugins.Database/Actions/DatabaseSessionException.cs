/*
 * Exception for database session failures that keeps a message and an inner exception and exposes
 * the given DatabaseError value as its integer Code.
 */
using System;
using System.Data.OleDb;
using System.Data.SqlClient;
using AutoMate.Utilities.UI;
using AutoMate.Plugins.Attributes;
using AutoMate.Plugins.Database.Binders.Database;
using AutoMate.Resources.Plugins.Database;
using System.Data.Sql;

namespace AutoMate.Plugins.Database.Actions
{
    public class DatabaseSessionException : Exception
    {
        public int Code { get; private set; }
        public DatabaseSessionException(string Message, DatabaseError DbError, Exception Inner)
            : base(Message, Inner)
        {
            Code = (int)DbError;
        }
    }
}
