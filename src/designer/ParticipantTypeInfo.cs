/*
 * Holds one participant-type row as strings: id, group, name, tree node key and the handler and
 * wrapper class names. When a handler class name is present it is resolved through TypesContainer
 * and instantiated with its parameterless constructor; custom handlers are then told the type's
 * Id.
 */
using System;
using Kingdee.BOS.IBPM.Model.Element;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.IBPM.PlugIn.Designer
{
    internal class ParticipantTypeInfo
    {
        /// <summary>
        /// A null row leaves every property null.
        /// </summary>
        public ParticipantTypeInfo(DynamicObject typeObject)
        {
            if (typeObject == null)
            {
                return;
            }

            // Every read column must hold a non-null value, since ToString is called on each one.
            this.Id = typeObject["Id"].ToString();
            this.Group = typeObject["FGroup"].ToString();
            this.Name = typeObject["FName"].ToString();
            this.TreeNodeKey = typeObject["FTreeNodeKey"].ToString();
            this.HandlerClass = typeObject["FHandlerClass"].ToString();
            this.WrapperClass = typeObject["FWrapperClass"].ToString();
            if (!string.IsNullOrWhiteSpace(this.HandlerClass))
            {
                var handlerType = TypesContainer.GetOrRegister(this.HandlerClass);
                if (handlerType != null)
                {
                    // The "as" cast leaves MemberHandler null when the created type does not
                    // implement IMemberHandler.
                    this.MemberHandler = Activator.CreateInstance(handlerType) as IMemberHandler;
                    if (this.MemberHandler is CustomMemberBaseHandler)
                    {
                        (this.MemberHandler as CustomMemberBaseHandler).CustomMemberTypeId = this.Id;
                    }
                }
            }
        }


        public string Id
        {
            get;
            protected set;
        }

        public string Group
        {
            get;
            protected set;
        }

        public string Name
        {
            get;
            protected set;
        }

        public string TreeNodeKey
        {
            get;
            set;
        }

        public string HandlerClass
        {
            get;
            set;
        }

        public string WrapperClass
        {
            get;
            set;
        }

        public IMemberHandler MemberHandler
        {
            get;
            protected set;
        }
    }
}
