/*
 * Loads a table of family types from a comma-separated text file and types its columns from the
 * parameters of a Revit family file. The constructor first reads the family, recording each
 * parameter as double, bool (yes/no) or string, and then parses the text file. The text file's
 * header names the columns, and each later line becomes a FamilyDataRow keyed by its first cell.
 * ToDataTable combines both results into a typed DataTable. SaveToFile writes a DataTable back
 * under the header exactly as it was read.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using JalmeNia.Utilities.AppDomainUtils;

namespace JalmeNia.Revit.RHeating.FamilyData
{
  public class FamilyData
  {
    /// <summary>
    /// Maps each column name to its position; FamilyDataRow uses it to look up cells by name.
    /// </summary>
    private Dictionary<string, int> parameterIndex;
    /// <summary>
    /// Maps the first cell of a row, the type name, to that row.
    /// </summary>
    private Dictionary<string, FamilyDataRow> rowIndex;
    private List<FamilyDataRow> rows;
    private List<string> columns;
    /// <summary>
    /// The raw header line, kept so SaveToFile can write it back unchanged.
    /// </summary>
    private string firstLine;
    /// <summary>
    /// False when the header or a row's cell count is rejected. In that case columns may be empty,
    /// or null for an empty file.
    /// </summary>
    public bool goodFormat = false;

    private UIApplication uiApp = null;
    private Dictionary<string, Type> parameters;
    /// <summary>
    /// Constructor
    /// </summary>
    public FamilyData(UIApplication uiApp, string rfaFileName, string txtFileName)
    {
      this.uiApp = uiApp;
      ReadRFA(rfaFileName);
      goodFormat = ReadFile(txtFileName);
    }

    /// <summary>
    /// A missing family file leaves parameters empty, so ToDataTable then types every column as
    /// string.
    /// </summary>
    private void ReadRFA(string rfaFileName)
    {
      parameters = new Dictionary<string, Type>();
      if (File.Exists(rfaFileName))
      {
        var rfaDoc = uiApp.Application.OpenDocumentFile(rfaFileName);
        // This local hides the field of the same name, so the field is reached through
        // this.parameters.
        FamilyParameterSet parameters = rfaDoc.FamilyManager.Parameters;
        foreach (FamilyParameter familyParameter in parameters)
        {
          // Storage is tested before the yes/no spec, so any parameter stored as a double is typed
          // double. A repeated parameter name would make Add throw.
          if (familyParameter.StorageType == StorageType.Double)
          {
            this.parameters.Add(familyParameter.Definition.Name, typeof(double));
          }
          else if (familyParameter.Definition.GetDataType() == SpecTypeId.Boolean.YesNo)
          {
            this.parameters.Add(familyParameter.Definition.Name, typeof(bool));
          }
          else
          {
            this.parameters.Add(familyParameter.Definition.Name, typeof(string));
          }
        }
        // The family is closed without saving, since it is only read.
        rfaDoc.Close(false);
      }
      else
      {
        System.Windows.Forms.MessageBox.Show(Ac.Mui.Localization.GetString("messageFileWasNotFound") + rfaFileName, ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
      }
    }
    public string[] Columns
    {
      // ToArray returns a new array each call, so callers cannot change the internal list.
      get { return columns.ToArray(); }
    }

    public FamilyDataRow[] Rows
    {
      get { return rows.ToArray(); }
    }

    public FamilyDataRow this[string key]
    {
      // An unknown type name throws KeyNotFoundException.
      get { return rowIndex[key]; }
    }

    private bool ReadFile(string fileName)
    {
      parameterIndex = new Dictionary<string, int>();
      rowIndex = new Dictionary<string, FamilyDataRow>();
      rows = new List<FamilyDataRow>(100);
      // Создаем StreamReader
      using (StreamReader reader = new StreamReader(fileName, Encoding.Default))
      {
        // Читаем первую строку: названия колонок
        firstLine = reader.ReadLine();
        if (firstLine == null)
        {
          System.Windows.Forms.MessageBox.Show(string.Format(Ac.Mui.Localization.GetString("messageNotSameType"), fileName), ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Information);
          return false;
        }

        // The header is split on every comma, with no handling of quotes, unlike the data lines.
        string[] categoryArray = firstLine.Split(',');

        columns = new List<string>(categoryArray.Length);

        // Every header cell after the first, which names the types, must carry "##".
        bool correctFormat = categoryArray.Length > 1;
        foreach (string _ in categoryArray.Skip(1))
        {
          if (_.IndexOf("##") < 0) { correctFormat = false; }
        }
        if (correctFormat)
        {
          for (int i = 0; i < categoryArray.Length; i++)
          {
            // Only the text before the first "##" names the column. For example, the header
            // "Name,Width##x" gives the columns Type_ParameterName and "Width".
            string[] categoryArrayInfo = categoryArray[i].Split(new string[] { "##" }, StringSplitOptions.None);
            if (i == 0)
            {
              categoryArrayInfo[0] = GlobalRadiatorParameters.Type_ParameterName;
            }
            // A column name that appears twice makes Add throw, and nothing in this method catches
            // it.
            parameterIndex.Add(categoryArrayInfo[0], i);
            columns.Add(categoryArrayInfo[0]);
          }
        }
        else
        {
          System.Windows.Forms.MessageBox.Show(string.Format(Ac.Mui.Localization.GetString("messageNotSameType"), fileName), ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Information);
          return false;
        }

        // Считываем остальные строки файла
        string line;
        while ((line = reader.ReadLine()) != null)
        {
          try
          {
            // Разбиваем на части строку: a value holding a comma or a quote comes quoted (SaveToFile)
            string[] items = new Microsoft.VisualBasic.FileIO.TextFieldParser(new StringReader(line))
              { Delimiters = new[] { "," }, HasFieldsEnclosedInQuotes = true, TrimWhiteSpace = false }.ReadFields();
            // Ошибка. Количество элементов должно соответствовать количеству столбцов.
            if (items.Count() != columns.Count)
            {
              System.Windows.Forms.MessageBox.Show(Ac.Mui.Localization.GetString("messageNotSameNumber"), ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
              return false;
            }
            FamilyDataRow row = new FamilyDataRow(items, parameterIndex);
            // A duplicate type name keeps its row but only the first row is indexed by that name;
            // a wrong column count instead aborts the whole read.
            rows.Add(row);
            rowIndex.Add(items[0], row);
          }
          catch { }
        }
      }
      // Returns true even if some lines were dropped.
      return true;
    }

    public void SaveToFile(DataTable dataTable, string fileName)
    {
      StreamWriter streamWriter = null;
      try
      {
        // Создаем StreamWriter
        using (streamWriter = new StreamWriter(fileName, false, Encoding.Default))
        {
          // Записываем первую строку: названия колонок
          streamWriter.WriteLine(firstLine);

          foreach (DataRow row in dataTable.Rows)
          {
            string line = "";
            foreach (DataColumn col in dataTable.Columns)
            {
              if (line != "")
              {
                line += ",";
              }
              if (col.DataType.Equals(typeof(bool)))
              {
                // Bools are written as 1 and 0.
                if ((bool)(row[col])) { line += "1"; }
                else { line += "0"; }
              }
              else
              {
                // A value containing a comma or a quote is quoted, so it reads back as one cell.
                string value = row[col].ToString();
                // Quotes inside a value are doubled. For example, say "hi", ok is written as "say
                // ""hi"", ok".
                line += value.IndexOfAny(new[] { ',', '"' }) < 0 ? value : "\"" + value.Replace("\"", "\"\"") + "\"";
              }
            }
            streamWriter.WriteLine(line);
          }
        }
      }
      catch (UnauthorizedAccessException e)
      {
        if (streamWriter != null){streamWriter.Dispose();}
        // Only access-denied errors are reported here; any other exception reaches the caller.
        MessageBox.Show(e.Message, ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
      return;
    }

    public DataTable ToDataTable()
    {
      DataTable result = new DataTable();
      foreach (string column in columns)
      {
        if (parameters.ContainsKey(column))
        {
          // A column takes the type recorded from the family when one is known, and string
          // otherwise.
          result.Columns.Add(column, parameters[column]);
        }
        else
        {
          result.Columns.Add(column, typeof(string));
        }
      }

      foreach (FamilyDataRow row in rows)
      {
        try
        {
          DataRow dataRow = result.NewRow();
          foreach (string parameterName in columns)
          {
            if (parameters.ContainsKey(parameterName))
            {
              Type type = parameters[parameterName];
              if (type.Equals(typeof(double)))
              {
                // If a conversion throws, the catch below drops the whole row from the table.
                dataRow[parameterName] = row.GetAsDouble(parameterName);
              }
              else if (type.Equals(typeof(bool)))
              {
                dataRow[parameterName] = row.GetAsBool(parameterName);
              }
              else
              {
                dataRow[parameterName] = row[parameterName];
              }
            }
            else
            {
              // Columns not found in the family keep their raw text.
              dataRow[parameterName] = row[parameterName];
            }
          }
          result.Rows.Add(dataRow);
        }
        catch { }
      }

      return result;
    }
  }
}
