/*
 * Declares the read side of the asset database: queries return lists of record IDs, which
 * GetDbObject and GetRecordID map to and from records, while AssetDbChanged raises change
 * notifications.
 */
using System;
using System.Collections.Generic;

namespace SmartMovie
{
    public interface IAssetDbQuery: IPublicInterface
    {
        List<UInt32> Query(string queryExpression);
        List<UInt32> QueryByDate(DateTime ft, DateTime st);
        List<UInt32> QueryByDate(DateTime time);

        string QueryString(string queryExpression);

        DbRecord GetDbObject(uint recordID);
        DbRecord GetDbObject(Guid recordGuid);
        uint GetRecordID(Guid recordGuid);

        event EventHandler<AssetDbChangedEventArgs> AssetDbChanged;
        bool FindRecord(DbRecordKeyPattern pattern, out uint recordId);

        string GetTagName(uint tagID);
        bool GetFirstEventDate(string eventStr, out DateTime time);
    }
}
