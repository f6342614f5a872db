/*
 * Print request body holding a title and a global flag; isGlobal stays true unless it is set
 * otherwise.
 */
using System.Runtime.Serialization;

namespace PrintTool.Models
{
    [DataContract]
    public class ReqPrintsNoPinModel : ReqBaseModel
    {
        /// <summary>
        /// 印刷情報のタイトル
        /// </summary>
        [DataMember(Name = "title", Order = 0)]
        private string _title;

        /// <summary>
        /// グルーバル or ローカル印刷情報フラグ
        /// </summary>
        [DataMember(Name = "isGlobal", Order = 1)]
        private bool _isGlobal = true;

        /// <summary>
        /// 初期化
        /// </summary>
        public ReqPrintsNoPinModel()
        {
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public ReqPrintsNoPinModel(ReqPrintsNoPinModel model)
        {
            //値を設定
            this.Title = model.Title;
            this.IsGlobal = model.IsGlobal;
        }
        public string Title
        {
            // Returns empty for null, and the copy constructor reads through this getter, so
            // copying a model with no title gives an empty title rather than null.
            get { return (this._title != null) ? this._title : ""; }
            set { this._title = value; }
        }

        public bool IsGlobal
        {
            get { return this._isGlobal; }
            set { this._isGlobal = value; }
        }
    }
}
