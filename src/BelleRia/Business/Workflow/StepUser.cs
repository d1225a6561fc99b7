/*
 * Wraps one EStepUser entity holding a FlowID, StepID and UserID, and saves it through the runtime
 * object factory. The three-id constructor loads the matching record or prepares an unsaved one.
 * save then updates or inserts depending on whether the entity already has an ID.
 */
using System;

namespace BelleRia.Business.Workflow
{
    public class StepUser
    {
        private BelleRia.Entities.Workflow.EStepUser info;
        public StepUser()
        {
            this.info = new BelleRia.Entities.Workflow.EStepUser();            
        }

        public StepUser(long flowId, long stepId, long userId)
        {
            string sqlwhere = "flowId = " + flowId + " and stepId=" + stepId + " and userId=" + userId;
            // Looks up by flowId, stepId and userId. If no record exists, a new entity carries the
            // three ids but no ID, so IsPersistent stays false until saved.
            info = Runtime.GetFactory().GetObject(typeof(BelleRia.Entities.Workflow.EStepUser), sqlwhere) as BelleRia.Entities.Workflow.EStepUser;
            if (info == null)
            {
                info = new BelleRia.Entities.Workflow.EStepUser();
                info.FlowID = flowId;
                info.StepID = stepId;
                info.UserID = userId;
            }
        }
        public StepUser(BelleRia.Entities.Workflow.EStepUser userInfo)
        {
            this.info = userInfo==null? new BelleRia.Entities.Workflow.EStepUser():userInfo;
        }  
        public BelleRia.Entities.Workflow.EStepUser Info
        {
            get
            {
                return info;
            }
        }

        /// <summary>
        /// An ID above zero marks a record that is already stored.
        /// </summary>
        public bool IsPersistent { get { return info.ID > 0; } }

        public void save()
        {
            if (this.IsPersistent)
            {
                Runtime.GetFactory().Update(info);
            }
            else
            {
               Runtime.GetFactory().Insert(info);
            }
        }
        public override bool Equals(object obj)
        {
            if (obj is StepUser)
            {
                StepUser user = (StepUser)obj ;
                // Two stored wrappers are equal when they share the entity ID, even if they are
                // separate objects. Otherwise only the same reference counts as equal.
                if (user.IsPersistent && this.IsPersistent)
                {
                    return base.Equals(obj) || this.Info.ID == user.Info.ID;
                }
                else return base.Equals(obj);
            }
            return false;
        }
        public override int GetHashCode()
        {
            // Uses the reference-based hash from object.
            return base.GetHashCode();
        }
    }
}
