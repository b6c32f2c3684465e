/*
 * Gives entity classes access to their own public properties by name, and a way to copy a DataRow
 * into those properties. The indexer and Contains find properties through TypeDescriptor, ignoring
 * case. Fill goes through the row's columns, converts each value to the matching property's type
 * and writes it through the indexer. Every failure is logged with
 * BLLVersionLogGlobalFunction.WriteLog at level "Error" and then rethrown.
 */
namespace VersionLog
{
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Reflection;

    public class PropertyBase
    {
        public object this[string name]
        {
            get
            {
                try
                {
                    PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(this);
                    if (properties != null)
                    {
                        // Find ignores case, so "databasename" reaches DatabaseName. An unknown
                        // name makes Find return null, the GetValue call then throws, and that
                        // exception is logged and rethrown.
                        return properties.Find(name, true).GetValue(this);
                    }
                    return null;
                }
                catch (Exception exception)
                {
                    BLLVersionLogGlobalFunction.WriteLog("Exception Occured >>> Message : " + exception.Message, "Error", BLLVersionLogGlobalFunction.MmDbConnectionString);
                    throw exception;
                }
            }
            set
            {
                try
                {
                    PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(this);
                    if (properties != null)
                    {
                        // The value must already be of the property's type; Fill converts values
                        // before they get here.
                        properties.Find(name, true).SetValue(this, value);
                    }
                }
                catch (Exception exception)
                {
                    BLLVersionLogGlobalFunction.WriteLog("Exception Occured >>> Message : " + exception.Message, "Error", BLLVersionLogGlobalFunction.MmDbConnectionString);
                    throw exception;
                }
            }
        }

        public bool Contains(string name)
        {
            try
            {
                PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(this);
                if (properties != null)
                {
                    PropertyDescriptor propertyDescriptor = properties.Find(name, true);
                    // Find returns null for a missing name, and Contains(null) is false, so
                    // unknown names give false instead of throwing.
                    return properties.Contains(propertyDescriptor);
                }
                return false;
            }
            catch (Exception exception)
            {
                BLLVersionLogGlobalFunction.WriteLog("Exception Occured Cont() >>> Message : " + exception.Message, "Error", BLLVersionLogGlobalFunction.MmDbConnectionString);
                throw exception;
            }
        }

        public void Fill(DataRow dr)
        {
            try
            {
                if (dr != null)
                {
                    foreach (DataColumn column in dr.Table.Columns)
                    {
                        Type underlyingType;
                        if (this.Contains(column.ColumnName))
                        {
                            // Unlike Contains, GetProperty is case-sensitive. A column that
                            // differs from the property only in case gives a null info, and the
                            // type is then taken from the property's current value.
                            PropertyInfo info = GetType().GetProperty(column.ColumnName);
                            if ((info != null) && info.PropertyType.UnderlyingSystemType.IsGenericType)
                            {
                                // For a DateTime? property the underlying type is DateTime, so
                                // ChangeType produces a DateTime that the nullable property
                                // accepts.
                                underlyingType = Nullable.GetUnderlyingType(info.PropertyType.UnderlyingSystemType);
                            }
                            else
                            {
                                underlyingType = (info != null) ? info.PropertyType : this[column.ColumnName].GetType();
                            }
                            if (dr[column.ColumnName] != DBNull.Value)
                            {
                                // ChangeType converts across numeric types; for example, an Int32
                                // column value is narrowed for a short property and throws
                                // OverflowException if it does not fit.
                                this[column.ColumnName] = Convert.ChangeType(dr[column.ColumnName], underlyingType);
                            }
                            else if (underlyingType.Name == "String")
                            {
                                // A null string column becomes string.Empty, the same default the
                                // entity fields start with. Other types are set to null.
                                this[column.ColumnName] = string.Empty;
                            }
                            else
                            {
                                this[column.ColumnName] = null;
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                BLLVersionLogGlobalFunction.WriteLog("Exception Occured Fill() >>> Message : " + exception.Message, "Error", BLLVersionLogGlobalFunction.MmDbConnectionString);
                throw exception;
            }
        }
    }
}
