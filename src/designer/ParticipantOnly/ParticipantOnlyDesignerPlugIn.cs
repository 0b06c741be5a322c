/*
 * Drives a participant-setting dialog that is opened from a parent process designer view. On
 * initialize it takes the member list the parent left in its session under a fixed key and removes
 * that key. It then loads participant types from the cached "IBPM_D_ParticipantType" rows, keeping
 * only types that name both a handler class and a wrapper class. Each type's handler fills its
 * edit view with the members of its own runtime type. A left tree groups the types and shows a
 * member count per type, and clicking a type node shows the matching panel. On a "Save" custom
 * event all handlers must accept their views; the members they return are then tagged with their
 * type id and written back into the parent session.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.IBPM.Model;
using Kingdee.BOS.IBPM.Model.Element;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Metadata.ElementSubClass;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.IBPM.PlugIn.Designer
{
    using Core = Kingdee.BOS.Core;
    [Description("流程设计-参与人")]
    [HotUpdate]
    public class ParticipantOnlyDesignerPlugIn : AbstractDynamicFormPlugIn
    {
        /// <summary>
        /// Key of the tree control that lists participant types; event keys in TreeNodeClick and
        /// CustomEvents are compared with it ignoring case.
        /// </summary>
        private const string CtrlKey_FTreeParticipantType = "FTreeParticipantType";
        /// <summary>
        /// Panels toggled by TreeNodeClick: a clicked node shows the panel whose key equals the
        /// node id and hides the rest, so type tree node keys are expected to match these keys. The
        /// first entry is also selected when the tree loads.
        /// </summary>
        private static string[] PanelKeys = new string[] {
            "FPanelUser",
            "FPanelRole",
            "FPanelPost",
            "FPanelReportLine",
            "FPanelDepartment",
            "FPanelVariable"
        };
        /// <summary>
        /// Prefix for group node ids, which are built as "group-1", "group-2" and so on, in the
        /// order the groups first appear.
        /// </summary>
        private const string GroupNodePrefix = "group";
        /// <summary>
        /// Session key used in both directions: the parent leaves the current members under it, and
        /// SaveMembers writes the edited list back under it.
        /// </summary>
        private const string SessionName_Members = "IBPM_SessionName_Members";

        /// <summary>
        /// Usable participant types in FSEQ order, filled once in OnInitialize; tree building,
        /// binding, counting, checking and saving all iterate it in this order.
        /// </summary>
        private List<ParticipantTypeInfo> _lstTypeInfo;
        /// <summary>
        /// Working member list, taken from the parent session at start and refilled in place on
        /// save.
        /// </summary>
        private List<IMember> _members { get; set; }



        #region 插件重载方法


        public override void OnInitialize(InitializeEventArgs e)
        {
            base.OnInitialize(e);

            // Must run before AfterCreateNewData binds members, so that _members is never null
            // there; after it the parent session no longer holds the key.
            GetMembersFromParent();

            // Throws when no usable type remains, which aborts initialization of the dialog.
            LoadTypeListNormal(Context);
        }


        /// <summary>
        /// 数据加载后，绑定参与者
        /// 因为业务插件的AfterCreateNewData，表单还是新建状态，这里的AfterCreateNewData是在数据加载之后
        /// </summary>
        /// <param name="e"></param>
        public override void AfterCreateNewData(EventArgs e)
        {
            // Relies on both _lstTypeInfo and _members having been set in OnInitialize.
            this.BindParticipant();
        }



        public override List<Core.Metadata.TreeNode> GetTreeViewData(TreeNodeArgs e)
        {
            // Without the tree control no nodes are returned and nothing is expanded or selected.
            TreeView treeview = View.GetControl<TreeView>(CtrlKey_FTreeParticipantType);
            if (treeview == null)
            {
                return null;
            }

            treeview.SetRootVisible(false);
            treeview.SetExpanded(true);

            List<Core.Metadata.TreeNode> ret = GetTreeNodes();


            #region 展开节点
            // Each returned node is a group node, so expanding them all makes every type node
            // visible at once.
            ret.ForEach(p =>
            {
                
                treeview.InvokeControlMethod("ExpandNode", p.id);
            });
            #endregion

            // Selects the node whose id is the first panel key; this hits a type node only if some
            // type's TreeNodeKey has that value.
            treeview.Select(PanelKeys[0]);

            return ret;
        }



        /// <summary>
        /// 点击树的节点时，
        /// </summary>
        /// <param name="e"></param>
        public override void TreeNodeClick(TreeNodeArgs e)
        {
            if (StringUtils.EqualsIgnoreCase(e.Key, CtrlKey_FTreeParticipantType))
            {
                string nodeKey = e.NodeId;
                // Group nodes such as "group-1" have no appearance in the layout, so clicking one
                // changes neither the panels nor the counts.
                if (View.LayoutInfo.GetAppearance(nodeKey) == null)
                {
                    return;
                }


                Control ctrl;

                foreach (string key in PanelKeys)
                {
                    ctrl = View.GetControl(key);
                    if (ctrl != null)
                    {
                        // When nodeKey equals one panel key, exactly that panel is shown; for any
                        // other type key every panel is hidden.
                        ctrl.Visible = StringUtils.EqualsIgnoreCase(key, nodeKey);
                    }
                }

                // Only the clicked type's count is recomputed, not the whole tree.
                RefreshParticipantTree(View, nodeKey);
            }
        }


        public override void CustomEvents(CustomEventsArgs e)
        {
            base.CustomEvents(e);

            if (StringUtils.EqualsIgnoreCase(e.Key, CtrlKey_FTreeParticipantType))
            {
                // An empty type id makes RefreshParticipantTree recompute the count of every type.
                RefreshParticipantTree(this.View, string.Empty);
            }
            else if (StringUtils.EqualsIgnoreCase(e.EventName, "MemberChanged"))
            {
                // The event argument is compared with TreeNodeKey, not with the type Id, when
                // choosing the node to refresh.
                string participantTypeId = e.EventArgs;
                this.RefreshParticipantTree(this.View, participantTypeId);
            }
            else if (StringUtils.EqualsIgnoreCase(e.EventName, "Save"))
            {
                this.SaveMembers();
            }
        }

        #endregion


        #region 绑定参与人

        /// <summary>
        /// For each type, selects the members whose runtime type equals the handler's MemberType
        /// exactly, so a subclass instance is not handed to its base type's handler. The handler
        /// writes them into its own edit view under the parent, or into this view when it returns
        /// none.
        /// </summary>
        private void BindParticipant()
        {
            foreach (ParticipantTypeInfo ti in this._lstTypeInfo)
            {
                IMemberHandler handler = ti.MemberHandler;
                var members = this._members.Where(t => t.GetType() == handler.MemberType).ToArray();
                IDynamicFormView view = handler.GetMembersEditView(View.ParentFormView) ?? View;
                handler.SetReceivers(view, members);
            }
        }
        #endregion



        #region 树相关

        /// <summary>
        /// 构造树节点
        /// </summary>
        /// <returns></returns>
        private List<Core.Metadata.TreeNode> GetTreeNodes()
        {
            int groupIndex = 1;
            List<Core.Metadata.TreeNode> treeNodes = new List<Core.Metadata.TreeNode>();

            // GroupBy keeps the order in which each group first appears and the source order
            // inside a group; types in FSEQ order with groups A, B, A yield "group-1" A with two
            // children, then "group-2" B with one.
            foreach (var group in this._lstTypeInfo.GroupBy(t => t.Group))
            {
                var g = group.First();
                Core.Metadata.TreeNode groupNode = new Core.Metadata.TreeNode
                {
                    id = this.BuildGroupNodeId(groupIndex),
                    text = g.Group
                };
                foreach (ParticipantTypeInfo ti in group)
                {
                    Core.Metadata.TreeNode typeNode = new Core.Metadata.TreeNode
                    {
                        id = ti.TreeNodeKey.ToString(),
                        text = ti.Name.ToString(),
                        parentid = groupNode.id
                    };
                    groupNode.children.Add(typeNode);
                }
                treeNodes.Add(groupNode);

                groupIndex++;
            }

            return treeNodes;
        }


        private string BuildGroupNodeId(int groupIndex)
        {
            return string.Format("{0}-{1}", GroupNodePrefix, groupIndex);
        }



        /// <summary>
        /// 如果participantTypeId有值，只刷新此节点，否则刷新Tree下所有子节点
        /// </summary>
        /// <param name="view"></param>
        /// <param name="participantTypeId"></param>
        private void RefreshParticipantTree(IDynamicFormView view, string participantTypeId)
        {
            TreeView tree = view.GetControl<TreeView>(CtrlKey_FTreeParticipantType);

            foreach (ParticipantTypeInfo ti in this._lstTypeInfo)
            {
                // Matches on TreeNodeKey ignoring case; an empty or blank id matches every type.
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(participantTypeId) || StringUtils.EqualsIgnoreCase(participantTypeId, ti.TreeNodeKey))
                {
                    // The handler is looked up by the type's Id, not by the tree key matched
                    // above.
                    var handler = this.GetHandler(ti.Id);

                    IDynamicFormView memberView = this.View;
                    // When the handler names a batch setting page, the row count is read from that
                    // page under the given view; otherwise from this dialog's own view.
                    if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(handler.BatchSettingPageId))
                    {
                        memberView = view.GetView(handler.BatchSettingPageId);
                    }

                    int memberCount = handler.GetEntityRowCount(memberView);

                    Core.Metadata.TreeNode newShowNode = new Core.Metadata.TreeNode
                    {
                        id = ti.TreeNodeKey,
                        text = string.Format("{0}({1})", ti.Name, memberCount)
                    };
                    tree.RefreshNode(ti.TreeNodeKey, newShowNode);
                }
            }
        }


        /// <summary>
        /// 按类型id，取对应的处理类
        /// </summary>
        /// <param name="typeId"></param>
        /// <returns></returns>
        private IMemberHandler GetHandler(string typeId)
        {
            // "Organization" returns null without searching the type list.
            if (StringUtils.EqualsIgnoreCase(typeId, "Organization"))
            {
                return null;
            }

            // Id match ignores case; with duplicate ids the first type in FSEQ order wins.
            ParticipantTypeInfo ti = this._lstTypeInfo.FirstOrDefault(m => StringUtils.EqualsIgnoreCase(m.Id, typeId));
            if (ti == null)
            {
                throw new IBPMException(string.Format(ResManager.LoadKDString("Id为{0}的处理类不存在。", "002406030017482", SubSystemType.BOS), typeId));
            }

            return ti.MemberHandler;
        }
        #endregion


        #region 参与人类型


        /// <summary>
        /// 正常流程下的取数方法
        /// </summary>
        /// <param name="ctx"></param>
        private void LoadTypeListNormal(Context ctx)
        {
            this._lstTypeInfo = new List<ParticipantTypeInfo>();
            // Loads every row of the type data from cache without filter, sorted by FSEQ; that
            // order fixes tree order and the order handlers are called in.
            var typeObjects = BusinessDataServiceHelper.LoadFromCache(
                ctx, 
                "IBPM_D_ParticipantType", 
                null, 
                null)
                .OrderBy(t => t["FSEQ"]).ToArray();

            #region 构造类型列表
            foreach (DynamicObject typeObject in typeObjects)
            {
                ParticipantTypeInfo ti = new ParticipantTypeInfo(typeObject);

                // Types lacking either class name are left out of the tree and never bound,
                // checked or saved.
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(ti.HandlerClass)
                    || ObjectUtils.IsNullOrEmptyOrWhiteSpace(ti.WrapperClass))
                {
                    continue;
                }

                this._lstTypeInfo.Add(ti);
            }

            if (this._lstTypeInfo.Count == 0)
            {
                // Having no usable type at all is treated as an error.
                throw new IBPMException(ResManager.LoadKDString("参与人类型为空。", "002406030017479", SubSystemType.BOS));
            }
            #endregion
        }



        #endregion








        #region 会话层

        private void GetMembersFromParent()
        {
            object val = null;
            // A missing key or a value that is not a List<IMember> both give an empty list.
            this.View.ParentFormView.Session.TryGetValue(SessionName_Members, out val);
            this._members = val as List<IMember> ?? new List<IMember>();
            // The value is consumed once; opening the dialog again without a new write starts with
            // no members.
            this.View.ParentFormView.Session[SessionName_Members] = null;
            this.View.ParentFormView.Session.Remove(SessionName_Members);
        }

        /// <summary>
        /// 参与人设定保存
        /// </summary>
        private void SaveMembers()
        {
            // Validation stops at the first handler that rejects its view, and nothing is written
            // to the session then.
            if (!this.CheckParticipant())
            {
                return;
            }

            List<IMember> members = this.GetParticipant();

            // 在会话里的参数只有刷新才能看到
            this._members.Clear();
            // Refilling the existing list keeps the instance written to the session below
            // identical to the one held in _members.
            this._members.AddRange(members);

            // 立即写入会话
            this.View.ParentFormView.Session[SessionName_Members] = this._members;
        }
        #endregion


        #region 设定参与人
        /// <summary>
        /// 检查参与人是否合法
        /// </summary>
        /// <returns></returns>
        private bool CheckParticipant()
        {
            // Uses the same view choice as BindParticipant: the handler's edit view under the
            // parent, or this view.
            foreach (ParticipantTypeInfo ti in this._lstTypeInfo)
            {
                IDynamicFormView view = ti.MemberHandler.GetMembersEditView(this.View.ParentFormView)
                    ?? this.View;
                if (!ti.MemberHandler.CheckParticipant(view))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 从控件取参与人集合
        /// </summary>
        /// <returns></returns>
        private List<IMember> GetParticipant()
        {
            IDynamicFormView parent = this.View.ParentFormView;

            List<IMember> participants = new List<IMember>();
            foreach (ParticipantTypeInfo ti in this._lstTypeInfo)
            {
                IDynamicFormView view = ti.MemberHandler.GetMembersEditView(parent)
                        ?? this.View;
                List<IMember> receivers = ti.MemberHandler.GetReceivers(view);
                foreach (IMember m in receivers)
                {
                    // Stamps each member with the owning type's Id, so the saved list records
                    // which type produced it.
                    m.ParticipantTypeId = ti.Id;
                }
                // The result holds types in FSEQ order, each type's members in the order its
                // handler returned them.
                participants.AddRange(receivers);
            }

            return participants;
        }
        #endregion
    }
}
