using System.Text.RegularExpressions;
using NordeLor;
using Microsoft.Office.Interop.Word;

namespace PrineLia
{
public partial class MSOAppInfo
{
   /// <summary>
   /// Writes the user variables' values as the results of the fields that name them (only merge
   /// fields in MODE_MERGEFIELD).
   /// </summary>
   private void InsertUserVariables(DocumentInfo docInfo, Document doc, int mode)
   {
      if (docInfo.UserVariables == null)
         return;
      foreach (Field field in doc.Fields)
      {
         if (mode == MODE_MERGEFIELD && field.Type != WdFieldType.wdFieldMergeField)
            continue;
         foreach (var userVariable in docInfo.UserVariables)
            if (Regex.IsMatch(field.Code.Text ?? "", @"\b" + Regex.Escape(userVariable.GetName()) + @"\b"))
               field.Result.Text = userVariable.GetValue();
      }
   }
}
}
