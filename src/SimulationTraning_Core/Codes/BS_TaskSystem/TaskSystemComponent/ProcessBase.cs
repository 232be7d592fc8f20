/*
 * Base for a task's per-stage process objects. Init stores the stage's JSON parameters and the
 * owning TaskBase; OnEnter, OnUpdate and OnExit are empty hooks for subclasses; OnClear drops both
 * references.
 */
using LitJson;

namespace AlroNo
{
    public class ProcessBase
    {
        public JsonData jsonData;
        public TaskBase taskBase;

        public virtual void Init(JsonData pJsonData, TaskBase pTaskbase)
        {
            jsonData = pJsonData;
            taskBase = pTaskbase;
        }

        public virtual void OnEnter()
        {
        }

        public virtual void OnUpdate()
        {
        }

        public virtual void OnExit()
        {
        }

        public virtual void OnClear()
        {
            jsonData = null;
            if (taskBase != null)
            {
                taskBase = null;
            }
        }
    }
}
