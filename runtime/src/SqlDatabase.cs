/*
 * Runs SQL text against a SqlConnection opened from the connection string in Arguments[0], and
 * turns the results into runtime items. Each operation first clears the error message in
 * Arguments[1]. On failure it stores the exception text there instead of throwing, so callers
 * check ErrorMessage or the returned flag. Result columns are typed from the reader's field types,
 * and only string and int columns carry values into the results.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace till.runtime {
    internal class SqlDatabase : ModuleBase { // db
        protected SqlConnection connection = null;
        internal string ConnectionString { get { return ((Arguments[0] as Scalar).StringValue); } }
        internal string ErrorMessage { get { return ((Arguments[1] as Scalar).StringValue); } set { ScalarFactory.SetStringValue(Arguments[1] as Scalar, value); } }
        internal bool IsOpen() {
            return connection != null && connection.State == ConnectionState.Open;
        }
        internal void Connect() {
            // Closed and cleared first, so a failed constructor leaves connection null. If Open
            // fails, the connection object is kept but IsOpen reports false.
            connection?.Dispose();
            connection = null;
            ErrorMessage = "";
            try {
                connection = new SqlConnection(ConnectionString);
                if(connection.State != ConnectionState.Closed)
                    return;
                connection.Open();
            }
            catch(Exception ex) {
                ErrorMessage = ex.Message;
            }
        }
        /// <summary>
        /// The connection object is kept after closing, and the next Connect disposes it.
        /// </summary>
        internal void Disconnect() {
            try {
                if(connection == null || connection.State != ConnectionState.Open)
                    return;
                connection.Close();
            }
            catch(Exception ex) {
                ErrorMessage = ex.Message;
            }
        }
        /// <summary>
        /// The query runs on the current connection. With no connection the command throws, the
        /// message is stored and false is returned. The count of affected rows is discarded.
        /// </summary>
        internal bool ExecuteCommand(string query) {
            var command = new SqlCommand(query, connection);
            ErrorMessage = "";
            try {
                var affected = command.ExecuteNonQuery();
            }
            catch(Exception ex) {
                ErrorMessage = ex.Message;
                return false;
            }
            return true;
        }
        internal GroupItem QueryRows(string query) {
            var result = new GroupItem();
            var command = new SqlCommand(query, connection);
            ErrorMessage = "";
            try {
                // The reader is disposed when the try block ends, also when an error is thrown.
                using var executed = command.ExecuteReader();
                if(executed is SqlDataReader) {
                    var reader = executed as SqlDataReader;
                    var fieldCount = reader.FieldCount;
                    var columns = new Scalar[fieldCount];
                    // Only string and int fields get a ScalarType here. Other columns keep
                    // whatever the Scalar constructor gives them.
                    for(int i = 0; i < fieldCount; i++) {
                        Type fieldType = reader.GetFieldType(i);
                        var column = new Scalar(reader.GetName(i));
                        if(fieldType == typeof(string))
                            column.ScalarType = Phase.String;
                        else if(fieldType == typeof(int))
                            column.ScalarType = Phase.Int;
                        columns[i] = column;
                    }
                    while(reader.Read()) {
                        var row = new MapValue();
                        for(int i = 0; i < fieldCount; i++) {
                            var column = columns[i];
                            var key = column.Name;
                            var value = reader.GetValue(i);
                            Scalar scalar = null;
                            // A column that passes neither check adds no member, so a row can hold
                            // fewer members than the query has columns. A database NULL in a
                            // string column becomes an empty string, because DBNull prints as
                            // empty.
                            if(ScalarFactory.IsStringScalar(column))
                                scalar = ScalarFactory.StringScalar(value.ToString());
                            else if(ScalarFactory.IsIntScalar(column))
                                scalar = ScalarFactory.ScalarFromObject(value);
                            if(scalar != null)
                                row.Members.Add(key, scalar);
                        }
                        result.Children.Add(row);
                    }
                    reader.Close();
                }
            }
            catch(Exception ex) {
                // After an error in the middle of reading, the rows added so far stay in the
                // result.
                ErrorMessage = ex.Message;
            }
            return result;
        }
        internal Scalar QueryScalar(string query) {
            // ExecuteScalar gives null when there are no rows, which leaves the empty result. A
            // NULL value arrives as DBNull, whose text is empty.
            var result = ScalarFactory.EmptyStringScalar;
            var command = new SqlCommand(query, connection);
            ErrorMessage = "";
            try {
                var value = command.ExecuteScalar();
                if(value != null)
                    ScalarFactory.AssignParsedText(result, value.ToString());
            }
            catch(Exception ex) {
                ErrorMessage = ex.Message;
            }
            return result;
        }
        internal GroupItem QueryResult(string query) {
            var result = new GroupItem();
            var command = new SqlCommand(query, connection);
            ErrorMessage = "";
            try {
                using var executed = command.ExecuteReader();
                if(executed is SqlDataReader) {
                    var reader = executed as SqlDataReader;
                    var fieldCount = reader.FieldCount;
                    // A single column gives a flat list of scalars. More columns give a list of
                    // rows, each an unnamed list in column order. For example, two rows of one int
                    // column give [1, 2], and two rows of an int and a string column give [[1,
                    // "a"], [2, "b"]].
                    var singleColumn = fieldCount == 1;
                    var columns = new Scalar[fieldCount];
                    for(int i = 0; i < fieldCount; i++) {
                        Type fieldType = reader.GetFieldType(i);
                        var column = new Scalar(reader.GetName(i));
                        if(fieldType == typeof(string))
                            column.ScalarType = Phase.String;
                        else if(fieldType == typeof(int))
                            column.ScalarType = Phase.Int;
                        columns[i] = column;
                    }
                    if(singleColumn) {
                        var column = columns[0];
                        var isString = ScalarFactory.IsStringScalar(column);
                        var isInt = ScalarFactory.IsIntScalar(column);
                        // If the single column is neither string nor int, every row is skipped and
                        // the list stays empty.
                        while(reader.Read()) {
                            var value = reader.GetValue(0);
                            Scalar scalar = null;
                            if(isString)
                                scalar = ScalarFactory.StringScalar(value.ToString());
                            else if(isInt)
                                scalar = ScalarFactory.ScalarFromObject(value);
                            if(scalar != null)
                                result.Children.Add(scalar);
                        }
                    }
                    else {
                        while(reader.Read()) {
                            var row = new GroupItem();
                            for(int i = 0; i < fieldCount; i++) {
                                var column = columns[i];
                                var key = column.Name;
                                var value = reader.GetValue(i);
                                Scalar scalar = null;
                                if(ScalarFactory.IsStringScalar(column))
                                    scalar = ScalarFactory.StringScalar(value.ToString());
                                else if(ScalarFactory.IsIntScalar(column))
                                    scalar = ScalarFactory.ScalarFromObject(value);
                                // Values are placed by position only, so a skipped column shifts
                                // the later values left within the row.
                                if(scalar != null)
                                    row.Children.Add(scalar);
                            }
                            result.Children.Add(row);
                        }
                    }
                    reader.Close();
                }
            }
            catch(Exception ex) {
                ErrorMessage = ex.Message;
            }
            return result;
        }
    }
}
