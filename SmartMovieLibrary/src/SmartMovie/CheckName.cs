/*
 * Checks a proposed folder name against the tag store. Null or empty gives EmptyName, a name
 * already stored in TagsTable under any tag type gives NameAlreadyExists, and any other name gives
 * Ok.
 */
namespace SmartMovie
{
    using System;
    using System.Collections.Generic;

    public class CheckName
    {
        public static TagValidationResult CheckFolderNameValidate(string folderName)
        {
            if (string.IsNullOrEmpty(folderName))
            {
                return TagValidationResult.EmptyName;
            }

            IAssetDbQuery query = PublicInterface.Get<IAssetDbQuery>();
            // Single quotes are doubled so that a name such as a'b stays inside one SQL string
            // literal.
            string sql = string.Format("select tagid from TagsTable where TagName='{0}';", folderName.Replace("'", "''"));
            List<uint> queryResult = query.Query(sql);
            if (queryResult.Count != 0)
            {
                return TagValidationResult.NameAlreadyExists;
            }

            return TagValidationResult.Ok;
        }
    }
}
