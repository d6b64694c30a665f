/*
 * Defines a DataSet with three tables for news, downloads and licences, all built on one generic
 * base that adds the shared columns, the two-column key and typed row access. Each concrete table
 * passes its name and id column to the base, may append one more column, and creates its own row
 * type, so lookups and indexers return typed rows whose properties read and write the columns by
 * name.
 */
using System;
using System.Data;

namespace Intel.SoftwareManager.Core.LocalStore
{
    /// <summary>
    /// The typed DataSet behind the local store, written by hand in the shape of a generated one
    /// and kept to what the logic uses. Each table is keyed on data_provider and the message id,
    /// and its columns run data_provider, id, is_read, is_new, show_popup_date, then its own.
    /// </summary>
    public class DataSetLocalStore : DataSet
    {
        private ProductNewsDataTable tableProductNews;
        private DownloadsDataTable tableDownloads;
        private LicensesDataTable tableLicenses;

        public DataSetLocalStore()
        {
            this.DataSetName = "DataSetLocalStore";
            this.tableProductNews = new ProductNewsDataTable();
            this.tableDownloads = new DownloadsDataTable();
            this.tableLicenses = new LicensesDataTable();
            // Adding the tables to Tables makes them part of the DataSet, so ReadXml and WriteXml
            // load and save them under these table names.
            base.Tables.Add(this.tableProductNews);
            base.Tables.Add(this.tableDownloads);
            base.Tables.Add(this.tableLicenses);
        }

        public ProductNewsDataTable ProductNews
        {
            get { return this.tableProductNews; }
        }

        public DownloadsDataTable Downloads
        {
            get { return this.tableDownloads; }
        }

        public LicensesDataTable Licenses
        {
            get { return this.tableLicenses; }
        }

        /// <summary>
        /// The columns every table has, its typed rows and the lookup on its two-column primary
        /// key.
        /// </summary>
        public abstract class MsgDataTable<TRow> : DataTable where TRow : MsgRow
        {
            /// <summary>
            /// Subclasses append their columns after this constructor has run, so values passed in
            /// order to Rows.Add line up with this order, as the store test's Rows.Add calls rely
            /// on.
            /// </summary>
            protected MsgDataTable(string tableName, string idColumnName)
            {
                this.TableName = tableName;
                DataColumn columndata_provider = new DataColumn("data_provider", typeof(string));
                DataColumn columnid = new DataColumn(idColumnName, typeof(string));
                base.Columns.Add(columndata_provider);
                base.Columns.Add(columnid);
                base.Columns.Add(new DataColumn("is_read", typeof(bool)));
                base.Columns.Add(new DataColumn("is_new", typeof(bool)));
                base.Columns.Add(new DataColumn("show_popup_date", typeof(DateTime)));
                // The key spans both columns, so the same id may sit under two providers, and
                // adding a second row with an equal pair throws a ConstraintException.
                this.PrimaryKey = new DataColumn[] { columndata_provider, columnid };
            }

            public int Count
            {
                get { return this.Rows.Count; }
            }

            public TRow this[int index]
            {
                // The cast holds only because NewRowFromBuilder in each subclass makes rows of
                // TRow; a plain DataRow would throw InvalidCastException here.
                get { return (TRow)this.Rows[index]; }
            }

            protected TRow FindByKey(string data_provider, string id)
            {
                // Rows.Find needs the primary key set in the constructor and takes the values in
                // key order; it yields null when no row matches, so callers get null, not an
                // exception.
                return (TRow)this.Rows.Find(new object[] { data_provider, id });
            }

            /// <summary>
            /// Tells the DataTable which row type to use, matching the rows that NewRowFromBuilder
            /// creates.
            /// </summary>
            protected override Type GetRowType()
            {
                return typeof(TRow);
            }
        }

        public abstract class MsgRow : DataRow
        {
            protected MsgRow(DataRowBuilder rb) : base(rb)
            {
            }

            public bool is_read
            {
                // Unboxing a DBNull throws InvalidCastException, so a row must have its flags and
                // date set before these getters are read.
                get { return (bool)this["is_read"]; }
                set { this["is_read"] = value; }
            }

            public bool is_new
            {
                get { return (bool)this["is_new"]; }
                set { this["is_new"] = value; }
            }

            public DateTime show_popup_date
            {
                get { return (DateTime)this["show_popup_date"]; }
                set { this["show_popup_date"] = value; }
            }
        }

        public class ProductNewsDataTable : MsgDataTable<ProductNewsRow>
        {
            public ProductNewsDataTable() : base("ProductNews", "news_id")
            {
            }

            public ProductNewsRow FindBydata_providernews_id(string data_provider, string news_id)
            {
                return FindByKey(data_provider, news_id);
            }

            /// <summary>
            /// DataTable calls this whenever it builds a row, so rows made by NewRow or Rows.Add
            /// are ProductNewsRow objects.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new ProductNewsRow(builder);
            }
        }

        public class ProductNewsRow : MsgRow
        {
            internal ProductNewsRow(DataRowBuilder rb) : base(rb)
            {
            }
        }

        public class DownloadsDataTable : MsgDataTable<DownloadsRow>
        {
            public DownloadsDataTable() : base("Downloads", "update_id")
            {
                // Appended after the base's five columns, so it takes the sixth value in a
                // Rows.Add call.
                base.Columns.Add(new DataColumn("download_and_install_mode", typeof(int)));
            }

            public DownloadsRow FindBydata_providerupdate_id(string data_provider, string update_id)
            {
                return FindByKey(data_provider, update_id);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new DownloadsRow(builder);
            }
        }

        public class DownloadsRow : MsgRow
        {
            internal DownloadsRow(DataRowBuilder rb) : base(rb)
            {
            }

            public int download_and_install_mode
            {
                get { return (int)this["download_and_install_mode"]; }
                set { this["download_and_install_mode"] = value; }
            }
        }

        public class LicensesDataTable : MsgDataTable<LicensesRow>
        {
            public LicensesDataTable() : base("Licenses", "license_id")
            {
                // Sixth column; the store test fills it with an ELicenseExpirationStatus cast to
                // int, and the property hands back that number.
                base.Columns.Add(new DataColumn("license_expiration_status", typeof(int)));
            }

            public LicensesRow FindBydata_providerlicense_id(string data_provider, string license_id)
            {
                return FindByKey(data_provider, license_id);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new LicensesRow(builder);
            }
        }

        public class LicensesRow : MsgRow
        {
            internal LicensesRow(DataRowBuilder rb) : base(rb)
            {
            }

            public int license_expiration_status
            {
                get { return (int)this["license_expiration_status"]; }
                set { this["license_expiration_status"] = value; }
            }
        }
    }
}
