/*
 * An Entity Framework 6 command interceptor that rewrites the SQL text of each non-query, reader
 * and scalar command just before it executes, by passing the text through the helper's
 * TranslateSql.
 */
using AgentPluginCommon;
using System.Data.Common;
using System.Data.Entity.Infrastructure.Interception;

namespace MiVBCommon
{
    public class EFCommandTranslationInterceptor : DbCommandInterceptor
    {
        private readonly BaseDatabaseHelper databaseHelper;

        public EFCommandTranslationInterceptor(BaseDatabaseHelper databaseHelper)
        {
            this.databaseHelper = databaseHelper;
        }

        public override void NonQueryExecuting(DbCommand command, DbCommandInterceptionContext<int> interceptionContext)
        {
            TranslateSqlCommand(command);
        }

        public override void ReaderExecuting(DbCommand command, DbCommandInterceptionContext<DbDataReader> interceptionContext)
        {
            TranslateSqlCommand(command);
        }

        public override void ScalarExecuting(DbCommand command, DbCommandInterceptionContext<object> interceptionContext)
        {
            TranslateSqlCommand(command);
        }

        private void TranslateSqlCommand(DbCommand command)
        {
            // CommandText is replaced in place, so the command executes with the translated text.
            command.CommandText = databaseHelper.TranslateSql(command.CommandText);
        }
    }
}
