/*
 * Copies content models and their fields between a main site and its child sites and keeps them in
 * step. OutModel turns a model and its field rows into Model and ModelField XML, ALLModelInfo asks
 * a site's API for model data, and TrueoneMode parses such XML into an M_ModelInfo. The insert,
 * compare and update methods work on these parsed objects. InsertMMode and InsertMode create a
 * local model, its field records and its table columns. UpMode and UpCMode overwrite an existing
 * model and add missing fields. IDs are paired in the union table, type 3 for models and type 12
 * for fields, and several methods rewrite a node's comma-separated model list.
 */
using System;
using System.Data;
using EvreTix.Components;
using EvreTix.Common;
using EvreTix.Model;
using EvreTix.BLL;
using System.Xml;
using System.Text;

namespace EvreTix.SiteServer
{
    public class SiteModel
    {
        /// <summary>
        /// Business-layer helpers are created with each SiteModel and shared by its methods.
        /// Database work goes through them and through sn, whose change methods build the model and
        /// field objects that get saved.
        /// </summary>
        B_Program bp = new B_Program();
        B_Node bn = new B_Node();
        B_Model bm = new B_Model();
        B_ModelField bf = new B_ModelField();
        B_UnionInfo bu = new B_UnionInfo();
        B_SitePas bsp = new B_SitePas();
        B_SiteInfoXMl bsx = new B_SiteInfoXMl();
        SiteNode sn = new SiteNode();
        public SiteModel()
        { 
       
       }
        #region 通过站点序列号SID从主站获取,模型数据
        /// <summary>
        /// 通过站点序列号SID从主站获取,模型数据
        /// </summary>
        /// <param name="sid">站点序列号SID</param>
        /// <param name="modelID">模型ID</param>
        /// <returns></returns>
        public string ALLModelInfo(int sid, int modelID)
        {
            // The request is a run of XML elements with no root element: InfoClass 4 and istype 2,
            // the SID and the model ID, marked as a Server request.
            SiteHelper sh = new SiteHelper();
            // The target host is the SiteIP stored for this SID; the URL is built with plain http
            // and the API page path.
            M_SitePas msp = bsp.GetSelectSID(sid);
            string oData = "<InfoClass>4</InfoClass>";
            oData += "<orderid>1</orderid>";
            oData += "" + "<SID>" + sid + "</SID>";
            oData += "<ServerType>Server</ServerType>";
            oData += "<istype>2</istype>";
            oData += "" + "<model>" + modelID + "</model>";
            // The reply text is returned as received, with no parsing or status check.
            string hh = sh.Sendinfo("http://" + msp.SiteIP + "/API/SitePortApi.aspx?Method=Getinfo", oData);

            return hh;
        }
        #endregion

        #region 返回模型数据
        /// <summary>
        /// 返回模型数据
        /// </summary>
        /// <param name="Modeid">主模型Id</param>
        /// <returns></returns>
        public string OutModel(int Modeid)
        {
            // When the type 3 lookup for Modeid returns a record with U_ID above zero, the model
            // read is that record's ChildID; otherwise it is Modeid itself. For example, Modeid 5
            // with a record whose ChildID is 12 reads model 12.
            int mid = 0;
            M_UnionInfo mu = bu.GetMainNodeID(Modeid, 3,0);
            if (mu.U_ID > 0)
            {
                mid = mu.ChildID;
            }
            else
            {
                mid = Modeid;
            }
            // The model rows come back as a DataSet; loading its GetXml text makes each row one
            // Table element whose child elements are the columns.
            DataSet ds = bm.GetProModelS(mid.ToString());
            XmlDocument cdoc = new XmlDocument();
            cdoc.LoadXml(ds.GetXml());
            XmlNodeList xn = cdoc.SelectNodes("//Table");
            StringBuilder doMain = new StringBuilder();
            foreach (XmlNode nn in xn)
            {
                // This path starts with //, so it searches the whole document rather than nn
                // alone; cm is non-null whenever any Table in the result has a ModelID element.
                XmlNode cm = nn.SelectSingleNode("//ModelID");


                if (cm != null)
                {
                    // The text of the row's first child element is taken as the model ID whose
                    // field rows are loaded.
                    DataSet ss = bf.GetProModelFieldS((nn.FirstChild).InnerText);
                    // A field DataSet whose XML is 30 characters or fewer counts as empty, and the
                    // model is written without fields. When the XML is longer but holds no Table
                    // rows, nothing is appended for this model at all.
                    if (ss.GetXml().Length > 30)
                    {
                        XmlDocument cf = new XmlDocument();
                        cf.LoadXml(ss.GetXml());
                        XmlNodeList fn = cf.SelectNodes("//Table");
                        if (fn.Count > 0)
                        {
                            StringBuilder doC = new StringBuilder();

                            foreach (XmlNode tt in fn)
                            {

                                // Each field row is written out in full with its element renamed
                                // from Table to ModelField.
                                doC.Append(tt.OuterXml.Replace("<Table>","<ModelField>").Replace("</Table>","</ModelField>"));

                            }
                            // Only the row's closing tag gets the fields, so they sit inside Model
                            // after the model's own columns. For example,
                            // <Table><ModelID>5</ModelID></Table> with one field becomes
                            // <Model><ModelID>5</ModelID><ModelField>...</ModelField></Model>.
                            doMain.Append(nn.OuterXml.Replace("<Table>", "<Model>").Replace("</Table>", doC.ToString() + "</Model>"));
                            doC.Remove(0,doC.Length);
                        }
                    }
                    else
                    {
                        // This branch emits the model with its element renamed and no ModelField
                        // children.
                        doMain.Append(nn.OuterXml.Replace("<Table>", "<Model>").Replace("</Table>", "</Model>"));
                    }
                }
            }

            // The result is a sequence of Model elements with no shared root; TrueoneMode reads a
            // Model element in this shape.
            return doMain.ToString();
        }
        #endregion

        #region 返回与xml序列化的M_ModelInfo类
        /// <summary>
        /// 返回与xml序列化的M_ModelInfo类
        /// </summary>
        /// <param name="mm"></param>
        /// <returns></returns>
        public M_ModelInfo backM_ModelInfo(M_ModelInfo mm)
        {
            // While the table name already exists, a random suffix from 101 to 999 is appended,
            // the model name is prefixed, and the check runs again on the same object. Article, if
            // taken, becomes Article457; if that is taken too, it becomes Article457823 and the
            // prefix is added twice.
            if (bm.isExistTableName(mm.TableName))
            {
                // A new Random is created on every pass, including each recursive one.
                Random rd = new Random();
                mm.TableName = mm.TableName + rd.Next(101, 1000);
                mm.ModelName = "主站" + mm.ModelName;
                // The recursive call's return value is not used; it changes mm in place, and the
                // caller gets that same object back.
                this.backM_ModelInfo(mm);
                return mm;
            }
            else
            {
                return mm;
            }

        }
        #endregion

        #region 插入关联模型
        /// <summary>
        /// 插入关联模型
        /// </summary>
        /// <param name="mo">模型</param>
        /// <param name="sid">站点序列</param>
        /// <param name="nodeid">节点Id</param>
        /// <returns></returns>
        public bool InsertMMode(M_ModelInfo mo, int sid, int nodeid)//插入关联模型
        {
            // The source model is copied into a fresh object with mode 0 and its ModelID zeroed,
            // so AddModel stores it as a new local model. The copy's TableName is later used for
            // the new columns.
            M_ModelInfo mf = new M_ModelInfo();
            mf = sn.changeM_ModelInfo(mf, mo, 0);
            mf.ModelID = 0;

            if (bm.AddModel(mf))
            {
                // The new model's ID is read back as the highest model ID, which relies on no
                // other model being added between AddModel and this call.
                int mID = bm.GetMaxModelID();
                // The type 3 pair is written only when the lookup by the source model ID returns
                // no record (U_ID not above zero). A repeated import of the same model therefore
                // keeps its first pairing and still creates another local model.
                M_UnionInfo mu = bu.GetMainNodeID(mo.ModelID, 3, 0);//得到主站模型ID

                if (mu.U_ID <= 0)
                {
                    M_UnionInfo muu = new M_UnionInfo();
                    muu.MainID = mo.ModelID;
                    muu.ChildID = mID;
                    muu.ISTYPE = 3;
                    muu.SID = sid;
                    muu.addtime = DateTime.Now;
                    bu.GetInsert(muu);
                }
                //插入主站对应子站模型字段
                if (mo.ModelField.Count > 0)
                {
                    // Each source field becomes a field record on the new model and a column of
                    // the copied table, with an SQL type chosen from its FieldType. A FieldType
                    // outside the switch leaves the type as empty text.
                    for (int p = 0; p < mo.ModelField.Count; p++)
                    {
                        // The source field is pointed at the new model before it is copied, which
                        // also changes the object held by the caller's mo.
                        mo.ModelField[p].ModelID = bm.GetMaxModelID();
                        M_ModelField mf2 = new M_ModelField();
                        mf2 = sn.changeM_ModelField(mf2, mo.ModelField[p], 0);
                        // The field record is added before the column, so GetMaxID below can find
                        // it.
                        bf.Add(mf2);

                        string str = "";
                        switch (mf2.FieldType)
                        {
                            case "TextType":
                                str = "nvarchar";
                                break;
                            case "MultipleTextType":
                                str = "ntext";
                                break;
                            case "MultipleHtmlType":
                                str = "ntext";
                                break;
                            case "OptionType":
                                str = "nvarchar";
                                break;
                            case "ListBoxType":
                                str = "ntext";
                                break;
                            case "NumType":
                                str = "int";
                                break;
                            case "DateType":
                                str = "datetime";
                                break;
                            case "PicType":
                                str = "nvarchar";
                                break;
                            case "MultiPicType":
                                str = "ntext";
                                break;
                            case "SmallFileType":
                                str = "nvarchar";
                                break;
                            case "FileType":
                                str = "ntext";
                                break;
                            case "OperatingType":
                                str = "nvarchar";
                                break;
                            case "SuperLinkType":
                                str = "nvarchar";
                                break;
                            case "GradeOptionType":
                                str = "nvarchar";
                                break;
                            case "ColorType":
                                str = "nvarchar";
                                break;
                        }
                        // The column is added to the copied model's table under the field's name,
                        // with an empty fourth argument.
                        bf.AddField(mf.TableName, mf2.FieldName, str, "");
                        // The highest field ID of the new model is taken as the ID of the field
                        // just added, so fields must be added one at a time in this order.
                        int sMaxField = bf.GetMaxID(mID);

                        //插入对应关系表
                        M_UnionInfo mus = new M_UnionInfo();
                        // In these type 12 field mappings, MainID holds the source site's field
                        // ID and ChildID the local field, as for the type 3 model mapping above.
                        mus.MainID = mo.ModelField[p].FieldID;
                        mus.ChildID = sMaxField;
                        mus.ISTYPE = 12;
                        mus.SID = sid;
                        mus.addtime = DateTime.Now;
                        bu.GetInsert(mus);
                    }

                }
                //添加进节点
                if (nodeid > 0)
                {
                    // When a node is given, the source model ID in its comma-separated list is
                    // replaced by the new ID. Order is kept and empty entries are dropped: 3,7,,9
                    // with source 7 and new ID 12 becomes 3,12,9.
                    M_Node mn = bn.GetNodeXML(nodeid);
                    string ss = "";
                    string[] mmods = mn.ContentModel.Split(new char[] { ',' },StringSplitOptions.RemoveEmptyEntries);
                    // An empty list is left as it is and the node is not saved.
                    if (mmods.Length > 0)
                    {
                        for (int k = 0; k < mmods.Length; k++)
                        {
                            // Entries are compared as text, so 07 would not match model 7.
                            if (mmods[k] == mo.ModelID.ToString())
                            {
                                mmods[k] = mID.ToString();
                            }

                            if (!string.IsNullOrEmpty(ss))
                            {
                                ss = ss + "," + mmods[k];
                            }
                            else
                            {
                                ss = mmods[k];
                            }
                        }
                        // The list is rebuilt without empty entries even when no ID matched.
                        mn.ContentModel = ss;

                        // Both the node record and its XML form are saved with the new list.
                        bn.UpdateNode(mn);
                        bn.UpdateNodeXML(mn);
                    }
                }
            }
            // True is returned whether or not AddModel succeeded; a failed add only skips every
            // later step.
            return true;
        }
        #endregion

        #region 插入普通模型（没有对应关系）
        /// <summary>
        /// 插入普通模型（没有对应关系）
        /// </summary>
        /// <param name="mo"></param>
        /// <param name="sid"></param>
        /// <param name="nodeid"></param>
        /// <returns></returns>
        public bool InsertMode(M_ModelInfo mo, int sid, int nodeid)
        {
            // The model is created as in InsertMMode, but the union pairs are stored the other way
            // round: MainID holds the local ID and ChildID the source ID.
            M_ModelInfo mf = new M_ModelInfo();
            mf = sn.changeM_ModelInfo(mf, mo, 0);
            mf.ModelID = 0;
            if(bm.AddModel(mf))
            {
                // As in InsertMMode, the new model's ID is taken as the highest model ID.
                int mID = bm.GetMaxModelID();
                //主站没有只建立关系
                if (!bu.isExistMainID(mo.ModelID, mID, 3, sid))
                {
                    M_UnionInfo muu = new M_UnionInfo();
                    muu.MainID = mID;
                    muu.ChildID = mo.ModelID;
                    muu.ISTYPE = 3;
                    muu.SID = sid;
                    muu.addtime = DateTime.Now;
                    bu.GetInsert(muu);
                }
                //插入主站对应子站模型字段
                if (mo.ModelField.Count > 0)
                {
                    for (int p = 0; p < mo.ModelField.Count; p++)
                    {
                        // Each source field is pointed at the new model, copied, stored as a
                        // record, and given a column with the same type mapping as InsertMMode.
                        mo.ModelField[p].ModelID = bm.GetMaxModelID();
                        M_ModelField mf2 = new M_ModelField();
                        mf2 = sn.changeM_ModelField(mf2, mo.ModelField[p], 0);
                        bf.Add(mf2);
                        string str = "";
                        switch (mf2.FieldType)
                        {
                            case "TextType":
                                str = "nvarchar";
                                break;
                            case "MultipleTextType":
                                str = "ntext";
                                break;
                            case "MultipleHtmlType":
                                str = "ntext";
                                break;
                            case "OptionType":
                                str = "nvarchar";
                                break;
                            case "ListBoxType":
                                str = "ntext";
                                break;
                            case "NumType":
                                str = "int";
                                break;
                            case "DateType":
                                str = "datetime";
                                break;
                            case "PicType":
                                str = "nvarchar";
                                break;
                            case "MultiPicType":
                                str = "ntext";
                                break;
                            case "SmallFileType":
                                str = "nvarchar";
                                break;
                            case "FileType":
                                str = "ntext";
                                break;
                            case "OperatingType":
                                str = "nvarchar";
                                break;
                            case "SuperLinkType":
                                str = "nvarchar";
                                break;
                            case "GradeOptionType":
                                str = "nvarchar";
                                break;
                            case "ColorType":
                                str = "nvarchar";
                                break;
                        }
                        bf.AddField(mf.TableName, mf2.FieldName, str, "");
                        // The highest field ID of the new model is taken as the ID of the field
                        // just added.
                        int sMaxField = bf.GetMaxID(mID);

                        //插入对应关系表
                        M_UnionInfo mus = new M_UnionInfo();
                        // The local field ID goes in MainID and the source field ID in ChildID.
                        // UpMode reads pairs in this direction: it looks them up by the child
                        // field ID and uses MainID as the local field.
                        mus.MainID = sMaxField;
                        mus.ChildID = mo.ModelField[p].FieldID;
                        mus.ISTYPE = 12;
                        mus.SID = sid;
                        mus.addtime = DateTime.Now;
                        bu.GetInsert(mus);
                    }

                }
                //*****添加节点
                //合并到节点
                if (nodeid <= 0 && nodeid != 0)
                {

                    // The highest model ID is taken again as the new model's ID, as text so it can
                    // be compared with list entries.
                    string nMID = bm.GetMaxModelID().ToString();
                    M_UnionInfo mu1 = new M_UnionInfo();
                    //判断在节点表是否存在
                    mu1 = bu.GetChildID(Math.Abs(nodeid), 1, sid);////通过负ID得到实际ID
                    if (mu1.U_ID > 0)
                    {
                        M_Node mn = bn.GetNodeXML(mu1.MainID);
                        // Nothing changes unless both the pair and the node exist, each with an ID
                        // above zero.
                        if (mn.NodeID > 0)
                        {
                            StringBuilder sss = new StringBuilder("");
                            // Every occurrence of the new model ID is removed from the list, and
                            // the ID is then appended once at the end. So 3,12,9 with new ID 12
                            // becomes 3,9,12, and an empty list becomes 12.
                            string[] ms = mn.ContentModel.Split(new char[] { ',' },StringSplitOptions.RemoveEmptyEntries);
                            if (ms.Length > 0)
                            {
                                for (int k = 0; k < ms.Length; k++)
                                {
                                    if (ms[k] != nMID)
                                    {
                                        if (string.IsNullOrEmpty(sss.ToString()))
                                        {
                                            sss.Append(ms[k]);
                                        }
                                        else
                                        {
                                            sss.Append("," + ms[k]);
                                        }
                                    }
                                }
                            }
                            if (string.IsNullOrEmpty(sss.ToString()))
                            {
                                sss.Append(nMID);
                            }
                            else
                            {
                                sss.Append("," + nMID);
                            }

                            // Unlike InsertMMode, the node is saved here even when its list was
                            // empty.
                            mn.ContentModel = sss.ToString();
                            bn.UpdateNode(mn);
                            bn.UpdateNodeXML(mn);
                        }
                    }
                }

            }
            // True is returned in every case.
            return true;//更新成功
        }
        #endregion
        #region 比较两个模型的内容
        /// <summary>
        /// 比较两个模型的内容
        /// </summary>
        /// <param name="Mxcontent"></param>
        /// <param name="Cxcontent"></param>
        /// <returns></returns>
        public string MainAndChild(string Mxcontent, string Cxcontent)
        {
            // Both arguments are parsed with TrueoneMode, and the first difference found decides
            // the code returned.
            M_ModelInfo mMode = TrueoneMode(Mxcontent);//主站
            M_ModelInfo cMoce = TrueoneMode(Cxcontent);//子站
            // Description, icon, item name and unit are compared only when the child's value is
            // non-empty, so an empty child description never yields 12 here. ModelType and
            // MultiFlag are always compared.
            if (!string.IsNullOrEmpty(cMoce.Description) && mMode.Description != cMoce.Description)
            {
                return "12";   //模型描述不一致
            }
            else if (!string.IsNullOrEmpty(cMoce.ItemIcon) && mMode.ItemIcon != cMoce.ItemIcon)
            {
                return "13";   //模型图标不一致
            }
            else if (!string.IsNullOrEmpty(cMoce.ItemName) && mMode.ItemName != cMoce.ItemName)
            {
                return "14";   //模型项目名称不一致
            }
            else if (!string.IsNullOrEmpty(cMoce.ItemUnit) && mMode.ItemUnit != cMoce.ItemUnit)
            {
                return "15";   //模型项目单位不一致
            }
            else if (mMode.ModelType != cMoce.ModelType)
            {
                return "2";  //模型类型不一致
            }
            else if (mMode.MultiFlag != cMoce.MultiFlag)
            {
                return "3";  //模型的MultiFlag相关的标志不一致
            }
            // With equal field counts, each child field is checked against every main field of the
            // same name. Child fields whose name has no match in the main model are not reported.
            if (mMode.ModelField.Count == cMoce.ModelField.Count)
            {
                if (cMoce.ModelField.Count > 0)
                {
                    for (int j = 0; j < cMoce.ModelField.Count; j++)
                    {
                        for (int k = 0; k < mMode.ModelField.Count; k++)
                        {
                            if (cMoce.ModelField[j].FieldName == mMode.ModelField[k].FieldName)
                            {
                                // Content, alias, type and the two flags are checked only when the
                                // main value is non-empty. A content difference returns both
                                // contents joined by 6, so main a and child b give a6b rather than
                                // a bare code.
                                if (!string.IsNullOrEmpty(mMode.ModelField[k].Content) && mMode.ModelField[k].Content != cMoce.ModelField[j].Content)
                                {
                                    return mMode.ModelField[k].Content + "6" + cMoce.ModelField[j].Content;  //模型的字段对应的值不一致   
                                }
                                else if (!string.IsNullOrEmpty(mMode.ModelField[k].FieldAlias) && mMode.ModelField[k].FieldAlias != cMoce.ModelField[j].FieldAlias)
                                {
                                    return "7";  //模型的字段对应的值不一致	(中文含义)
                                }
                                else if (!string.IsNullOrEmpty(mMode.ModelField[k].FieldName) && mMode.ModelField[k].FieldName != cMoce.ModelField[j].FieldName)
                                {
                                    return "8";  //模型的字段对应的值不一致	(英文标识)
                                }
                                else if (!string.IsNullOrEmpty(mMode.ModelField[k].FieldType) && mMode.ModelField[k].FieldType != cMoce.ModelField[j].FieldType)
                                {
                                    return "9";  //模型的字段对应的值不一致  （数据类型）
                                }
                                else if (!string.IsNullOrEmpty(mMode.ModelField[k].IsShow.ToString()) && mMode.ModelField[k].IsShow != cMoce.ModelField[j].IsShow)
                                {
                                    return "10";  //模型的字段对应的值不一致  （字段的前台显示）
                                }
                                else if (!string.IsNullOrEmpty(mMode.ModelField[k].IsView.ToString()) && mMode.ModelField[k].IsView != cMoce.ModelField[j].IsView)
                                {
                                    return "11";  //模型的字段对应的值不一致 （字段是否可见）
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // A different field count returns 12, the same code the description check returns.
                return "12";   //模型字段的数量不一致
            }
            // 0 means none of these checks found a difference.
            return "0";
        }
        #endregion
        #region 修改子站模型(通过关系表)
        /// <summary>
        /// 修改子站模型(通过关系表)
        /// </summary>
        public bool UpMode(string Mcontent, string Ccontent, int sid)
        {
            // The first argument is the stored model to update, and the second supplies the
            // values.
            M_ModelInfo mMode = TrueoneMode(Mcontent);//主站信息
            M_ModelInfo cMoce = TrueoneMode(Ccontent);//子站信息

            // Empty or missing texts from the second model become empty strings on the first.
            // ModelType and MultiFlag are copied as they are.
            mMode.ContentModule = string.IsNullOrEmpty(cMoce.ContentModule) ? "" : cMoce.ContentModule;
            mMode.Description = string.IsNullOrEmpty(cMoce.Description) ? "" : cMoce.Description;
            mMode.ItemIcon = string.IsNullOrEmpty(cMoce.ItemIcon) ? "" : cMoce.ItemIcon;
            mMode.ItemName = string.IsNullOrEmpty(cMoce.ItemName) ? "" : cMoce.ItemName;
            mMode.ItemUnit = string.IsNullOrEmpty(cMoce.ItemUnit) ? "" : cMoce.ItemUnit;
            mMode.ModelType = cMoce.ModelType;
            mMode.MultiFlag = cMoce.MultiFlag;
            // The ModelID and TableName written are those of the first argument; only the copied
            // properties change.
            bm.UpdateModel(mMode);
            if (cMoce.ModelField.Count > 0)
            {
                for (int j = 0; j < cMoce.ModelField.Count; j++)
                {
                    M_ModelField mff = new M_ModelField();

                    // The type 12 pair is looked up by the child field ID and SID, and its MainID
                    // gives the local field, as InsertMode and this method write it.
                    M_UnionInfo mu = bu.GetChildID(cMoce.ModelField[j].FieldID,12,sid);
                    if (mu.U_ID > 0)
                    {
                        // A field with a pair is updated only when the first model parsed with at
                        // least one field.
                        if (mMode.ModelField.Count > 0)
                        {
                            // The child field is pointed at the local field and model before it is
                            // copied with mode 1 and saved as an update.
                            cMoce.ModelField[j].FieldID = mu.MainID;
                            cMoce.ModelField[j].ModelID = mMode.ModelID;
                            mff = sn.changeM_ModelField(mff, cMoce.ModelField[j], 1);
                            bf.Update(mff);
                        }
                    }
                    else
                    {
                        cMoce.ModelField[j].ModelID = mMode.ModelID;
                        // The field is pointed at the local model and copied with mode 1 before
                        // being either matched by name or added.
                        mff = sn.changeM_ModelField(mff, cMoce.ModelField[j], 1);
                        // Without a mapping, the local field with the same name is updated;
                        // otherwise a new field, column and mapping are created.
                        if (bf.IsExists(mMode.ModelID, cMoce.ModelField[j].FieldName))
                        {
                            // The existing local field's ID is taken by name, so the update
                            // replaces that record.
                            mff.FieldID = bf.GetModelByName(mMode.ModelID, mff.FieldName).FieldID;
                            bf.Update(mff);
                        }
                        else 
                        {
                            // A new field gets a record, a column of the first model's table and a
                            // pair, with the local field in MainID and the child field in ChildID.
                            // An unlisted FieldType gives empty text as the column type.
                            bf.Add(mff);
                            string str = "";
                            switch (mff.FieldType)
                            {
                                case "TextType":
                                    str = "nvarchar";
                                    break;
                                case "MultipleTextType":
                                    str = "ntext";
                                    break;
                                case "MultipleHtmlType":
                                    str = "ntext";
                                    break;
                                case "OptionType":
                                    str = "nvarchar";
                                    break;
                                case "ListBoxType":
                                    str = "ntext";
                                    break;
                                case "NumType":
                                    str = "int";
                                    break;
                                case "DateType":
                                    str = "datetime";
                                    break;
                                case "PicType":
                                    str = "nvarchar";
                                    break;
                                case "MultiPicType":
                                    str = "ntext";
                                    break;
                                case "SmallFileType":
                                    str = "nvarchar";
                                    break;
                                case "FileType":
                                    str = "ntext";
                                    break;
                                case "OperatingType":
                                    str = "nvarchar";
                                    break;
                                case "SuperLinkType":
                                    str = "nvarchar";
                                    break;
                                case "GradeOptionType":
                                    str = "nvarchar";
                                    break;
                                case "ColorType":
                                    str = "nvarchar";
                                    break;
                            }
                            bf.AddField(mMode.TableName, mff.FieldName, str, "");
                            // The highest field ID of the model is taken as the new field's ID.
                            int sMaxField = bf.GetMaxID(mMode.ModelID);

                            //插入对应关系表
                            M_UnionInfo mus = new M_UnionInfo();
                            mus.MainID = sMaxField;
                            mus.ChildID = cMoce.ModelField[j].FieldID;
                            mus.ISTYPE = 12;
                            mus.SID = sid;
                            mus.addtime = DateTime.Now;
                            bu.GetInsert(mus);
                        }
                    }
                }
            }
            return true;
        }
        #endregion
        #region 修改主站模型(通过关系表)
        /// <summary>
        /// 修改主站模型(通过关系表)
        /// </summary>
        public bool UpCMode(string Mcontent, string Ccontent, int nodeid)
        {
            // The arguments are the other way round from UpMode: the second argument is the stored
            // model to update, and the first supplies the values.
            M_ModelInfo mMode = TrueoneMode(Mcontent);//子站信息
            M_ModelInfo cMoce = TrueoneMode(Ccontent);//主站信息

            // Empty texts become empty strings, and ModelType and MultiFlag are copied directly,
            // as in UpMode.
            cMoce.ContentModule = string.IsNullOrEmpty(mMode.ContentModule) ? "" : mMode.ContentModule;
            cMoce.Description = string.IsNullOrEmpty(mMode.Description) ? "" : mMode.Description;
            cMoce.ItemIcon = string.IsNullOrEmpty(mMode.ItemIcon) ? "" : mMode.ItemIcon;
            cMoce.ItemName = string.IsNullOrEmpty(mMode.ItemName) ? "" : mMode.ItemName;
            cMoce.ItemUnit = string.IsNullOrEmpty(mMode.ItemUnit) ? "" : mMode.ItemUnit;
            cMoce.ModelType = mMode.ModelType;
            cMoce.MultiFlag = mMode.MultiFlag;

            bm.UpdateModel(cMoce);
            // The node's list is rewritten for a model without fields too.
            if (mMode.ModelField.Count > 0 || nodeid > 0)
            {
                for (int j = 0; j < mMode.ModelField.Count; j++)
                {

                    M_ModelField mff = new M_ModelField();

                    // The pair is looked up by the source field ID, and its ChildID is the local
                    // field, the direction this method and InsertMMode write.
                    M_UnionInfo mu = bu.GetMainNodeID(mMode.ModelField[j].FieldID, 12, 0);//关联ID
                    if (mu.U_ID > 0)
                    {
                        if (mMode.ModelField.Count > 0)
                        {
                            // The source field is pointed at the local field and model, copied
                            // with mode 1 and saved as an update.
                            mMode.ModelField[j].FieldID = mu.ChildID;
                            mMode.ModelField[j].ModelID = cMoce.ModelID;
                            mff = sn.changeM_ModelField(mff, mMode.ModelField[j], 1);
                            bf.Update(mff);
                        }
                    }
                    else
                    {
                        mMode.ModelField[j].ModelID = cMoce.ModelID;
                        mff = sn.changeM_ModelField(mff, mMode.ModelField[j], 1);
                        // Without a pair, a field of the same name on the local model is updated.
                        // Otherwise a field is added, with a column typed by FieldSqlType and a
                        // new pair.
                        if (bf.IsExists(cMoce.ModelID, mMode.ModelField[j].FieldName))
                        {
                            mff.FieldID = bf.GetModelByName(cMoce.ModelID, mff.FieldName).FieldID;
                            bf.Update(mff);
                        }
                        else
                        {
                            
                            // The record is added before the column and before GetMaxID, so the
                            // highest field ID read below is this field's.
                            bf.Add(mff);
                            bf.AddField(cMoce.TableName, mff.FieldName, FieldSqlType(mff.FieldType), "");
                            //插入对应关系表

                            int sMaxField = bf.GetMaxID(cMoce.ModelID);
                            M_UnionInfo mus = new M_UnionInfo();
                            mus.MainID = mMode.ModelField[j].FieldID;
                            mus.ChildID = sMaxField;
                            mus.ISTYPE =  12;
                            // Pairs made here carry SID 0.
                            mus.SID = 0;
                            mus.addtime = DateTime.Now;
                            bu.GetInsert(mus);
                        }
                    }
                }
                //添加节点
                if (nodeid > 0)
                {
                    // The node's list has the source model ID replaced by the local one in place,
                    // as in InsertMMode; an empty list is left unsaved.
                    M_Node mn = bn.GetNodeXML(nodeid);
                    string ss = "";
                    string[] mms = mn.ContentModel.Split(new char[] { ',' },StringSplitOptions.RemoveEmptyEntries);
                    if (mms.Length > 0)
                    {
                        for (int k = 0; k < mms.Length; k++)
                        {
                            if (mms[k] == mMode.ModelID.ToString())
                            {
                                mms[k] = cMoce.ModelID.ToString();
                            }
                            if (!string.IsNullOrEmpty(ss))
                            {
                                ss = ss + "," + mms[k];
                            }
                            else
                            {
                                ss = mms[k];
                            }
                        }

                        mn.ContentModel = ss;
                        bn.UpdateNode(mn);
                        bn.UpdateNodeXML(mn);
                    }
                }

            }
            // True is returned in every case.
            return true;
        }
        #endregion
        /// <summary>
        /// The SQL column type of a field type, as InsertMMode maps it; "" for a type not listed.
        /// </summary>
        public static string FieldSqlType(string fieldType)
        {
            // This is the same mapping the inline switches use: five multi-value or long types map
            // to ntext, NumType to int, DateType to datetime, and eight single-value types to
            // nvarchar.
            switch (fieldType)
            {
                case "MultipleTextType":
                case "MultipleHtmlType":
                case "ListBoxType":
                case "MultiPicType":
                case "FileType":
                    return "ntext";
                case "NumType":
                    return "int";
                case "DateType":
                    return "datetime";
                case "TextType":
                case "OptionType":
                case "PicType":
                case "SmallFileType":
                case "OperatingType":
                case "SuperLinkType":
                case "GradeOptionType":
                case "ColorType":
                    return "nvarchar";
                default:
                    return "";
            }
        }
        #region 将Xml序列化模型，还原成M_ModelInfo对象
        /// <summary>
        /// 将Xml序列化模型，还原成M_ModelInfo对象
        /// </summary>
        /// <param name="Xcontent">序列化的内容</param>
        /// <returns></returns>
        public M_ModelInfo TrueoneMode(string Xcontent)
        {
            // LoadXml needs one well-formed document with a single root, so text made of several
            // sibling Model elements fails to load here.
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(Xcontent);
            // The first Model element anywhere in the document is read; if there is none, xn is
            // null and the HasChildNodes check throws.
            XmlNode xn = xmldoc.SelectSingleNode("//Model");
            //继续进行模型解序列化
            M_ModelInfo mi = new M_ModelInfo();
            if (xn.HasChildNodes)
            {
                XmlNodeList xnModel = xn.ChildNodes;

                foreach (XmlNode cMode in xnModel)
                {
                    // Elements with no child node are skipped and leave the property at its
                    // default. Each value is the Value of the first child node, which is the text
                    // for an element holding plain text.
                    if (cMode.FirstChild != null)
                    {
                        // Names are matched case-sensitively and unknown names are ignored. The
                        // ContentTemplate element fills ContentModule.
                        switch (cMode.Name)
                        {
                            case "ModelID":
                                // Numbers and flags are read with DataConverter's CLng and CBool
                                // rather than parsed directly.
                                mi.ModelID = DataConverter.CLng(cMode.FirstChild.Value);
                                break;
                            case "ModelName":
                                mi.ModelName = cMode.FirstChild.Value;
                                break;
                            case "Description":
                                mi.Description = cMode.FirstChild.Value;
                                break;
                            case "TableName":
                                mi.TableName = cMode.FirstChild.Value;
                                break;
                            case "ItemName":
                                mi.ItemName = cMode.FirstChild.Value;
                                break;
                            case "ItemUnit":
                                mi.ItemUnit = cMode.FirstChild.Value;
                                break;
                            case "ItemIcon":
                                mi.ItemIcon = cMode.FirstChild.Value;
                                break;
                            case "ContentTemplate":
                                mi.ContentModule = cMode.FirstChild.Value;
                                break;
                            case "ModelType":
                                mi.ModelType = DataConverter.CLng(cMode.FirstChild.Value);
                                break;
                            case "MultiFlag":
                                mi.MultiFlag = DataConverter.CBool(cMode.FirstChild.Value);
                                break;

                            // Each ModelField element adds one field, even when all its children
                            // are empty. Inside it, the ID elements are named FieldID and ModelId
                            // and the order element OrderId, so a child named ModelID is ignored.
                            case "ModelField":
                                M_ModelField mMF = new M_ModelField();
                                XmlNodeList xnCode = cMode.ChildNodes;
                                foreach (XmlNode cCode in xnCode)
                                {
                                    if (cCode.FirstChild != null)
                                    {
                                        switch (cCode.Name)
                                        {
                                            case "FieldID":
                                                mMF.FieldID = DataConverter.CLng(cCode.FirstChild.Value);
                                                break;
                                            case "ModelId":
                                                mMF.ModelID = DataConverter.CLng(cCode.FirstChild.Value);
                                                break;
                                            case "FieldName":
                                                mMF.FieldName = cCode.FirstChild.Value;
                                                break;
                                            case "FieldAlias":
                                                mMF.FieldAlias = cCode.FirstChild.Value;
                                                break;
                                            case "FieldTips":
                                                mMF.FieldTips = cCode.FirstChild.Value;
                                                break;
                                            case "Description":
                                                mMF.Description = cCode.FirstChild.Value;
                                                break;
                                            case "IsNotNull":
                                                mMF.IsNotNull = DataConverter.CBool(cCode.FirstChild.Value);
                                                break;
                                            case "IsSearchForm":
                                                mMF.IsSearchForm = DataConverter.CBool(cCode.FirstChild.Value);
                                                break;
                                            case "FieldType":
                                                mMF.FieldType = cCode.FirstChild.Value;
                                                break;
                                            case "Content":
                                                mMF.Content = cCode.FirstChild.Value;
                                                break;
                                            case "OrderId":
                                                mMF.OrderID = DataConverter.CLng(cCode.FirstChild.Value);
                                                break;
                                            case "ShowList":
                                                mMF.ShowList = DataConverter.CBool(cCode.FirstChild.Value);
                                                break;
                                            case "ShowWidth":
                                                mMF.ShowWidth = DataConverter.CLng(cCode.FirstChild.Value);
                                                break;
                                            case "IsShow":
                                                mMF.IsShow = DataConverter.CBool(cCode.FirstChild.Value);
                                                break;
                                            case "IsView":
                                                mMF.IsView = DataConverter.CBool(cCode.FirstChild.Value);
                                                break;
                                        }

                                    }
                                }
                                // Fields are added in document order, which the index-based loops
                                // in the insert and update methods follow.
                                mi.ModelField.Add(mMF);
                                break;

                        }
                    }

                }
            }

            // The object is returned even when the Model element is empty, holding only default
            // values.
            return mi;
        }
        #endregion
    }
}
