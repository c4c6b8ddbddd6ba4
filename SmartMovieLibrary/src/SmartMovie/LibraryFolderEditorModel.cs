using System;
using System.Collections.Generic;

namespace SmartMovie
{
    /// <summary>
    /// TagEditorModel でのフォルダー編集を拡張するクラス。
    /// フォルダーノードのツリー情報取得機能を実装したクラス。
    /// </summary>
    public class LibraryFolderEditorModel : TagEditorModel
    {
        /// <summary>
        /// 選択したフォルダー情報をツリー保存するツリー操作クラス。
        /// </summary>
        private TreeBuilder<Tag> _treeBuilder = new TreeBuilder<Tag>();

        /// <summary>
        /// 初期化を行う。
        /// </summary>
        public LibraryFolderEditorModel() : base()
        {
        }

        /// <summary>
        /// 選択タグ更新を行う（オーバーライド）。
        /// </summary>
        /// <param name="addedTags">追加したタグ情報リスト。</param>
        /// <param name="removedTags">削除したタグ情報リスト。</param>
        protected override void UpdateTagsOverride(List<Tag> addedTags, List<Tag> removedTags)
        {
            // Sorting works on a copy so the caller's added list keeps its order.
            List<Tag> sortedAddedTags = new List<Tag>(addedTags);
            // ソートを行う: tags that are not sorted, such as the "all" folder, come first.
            sortedAddedTags.Sort((a, b) => { return (a.IsSortEnable && b.IsSortEnable) ? string.Compare(a.Label, b.Label, true) : a.IsSortEnable.CompareTo(b.IsSortEnable); });
            // 削除タグ情報をツリーから削除する
            foreach (Tag tag in removedTags)
            {
                // The returned list appears to run from root to the found node, so the last two
                // entries are parent and child.
                List<Tag> nodes = _treeBuilder.FindNode(tag.Label);
                // A single-node path has no parent to cut from, and null means the label is
                // absent, so both are skipped.
                if (nodes != null && 1 < nodes.Count)
                {
                    int index = nodes.Count - 2;
                    nodes[index].Children.Remove(nodes[index + 1]);
                }
            }
            // 追加タグをツリー情報に追加する
            foreach (Tag tag in sortedAddedTags)
            {
                // Labels already in the tree are not added twice, so a duplicate in the added list
                // is ignored.
                if (_treeBuilder.FindNode(tag.Label) == null)
                {
                    // Sorted insertion lets sibling nodes appear in label order, ignoring case.
                    _treeBuilder.AddNodeInstance(tag.Label, tag);
                }
            }
        }

        /// <summary>
        /// タグ情報ツリーを取得する。
        /// </summary>
        public Tag TagTree { get => _treeBuilder.RootNode; }
    }
}
