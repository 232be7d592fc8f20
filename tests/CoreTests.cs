/*
 * Tests the task system's parts that need no server: messages to and from JSON, a task's hand-over
 * between its state processes, the order tasks sort in, creating objects by type name, saving and
 * reading text files, and the named-message listeners. RecordingProcess stands in for a real
 * process, so the hand-over tests can see the exact order of enter, update and exit calls. Each
 * test builds its own objects. The MessageHelper test removes its listeners before it ends, so
 * none of them outlives it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AlroNo;
using LitJson;
using quest.roleTaskHandler;
using ServerMsg.Push;
using Xunit;

// MessageHelper and the facade's client registry are shared by all tests.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TaskSystem.Tests
{
    // A process that records the calls it gets, to see ChangeToProcess hand over.
    public class RecordingProcess : ProcessBase
    {
        /// <summary>
        /// Each hook appends its name here, so a test can compare the exact sequence of calls a
        /// process got.
        /// </summary>
        public List<string> Calls = new List<string>();

        public override void OnEnter() { Calls.Add("enter"); }

        public override void OnUpdate() { Calls.Add("update"); }

        public override void OnExit() { Calls.Add("exit"); }
    }

    public class CoreTests
    {
        [Fact]
        public void WireFormat_RequestWritesItsKeys_ResponseAndPushReadTheirs()
        {
            JsonData json = new JsonData();
            new ProcessTaskRequest { role_id = 7, task_inst_id = 3 }.Serialize(json);
            // This compares exact text, so the request must write role_id before task_inst_id. The
            // JSON object keeps keys in insertion order and prints no spaces.
            Assert.Equal("{\"role_id\":7,\"task_inst_id\":3}", json.ToString());

            FinishTaskResponse response = new FinishTaskResponse();
            response.DeSerialize(JsonMapper.ToObject("{\"reward\":{\"money\":2,\"exp\":4},\"inst\":{\"id\":5,\"task_node_id\":102,\"task_node_status\":0,\"finish\":0},\"before_node_id\":101}"));
            Assert.Equal(2ul, response.reward.money);
            Assert.Equal(4ul, response.reward.exp);
            Assert.Equal(5, response.inst.id);
            Assert.Equal(102, response.inst.task_node_id);
            Assert.Equal(101, response.before_node_id);
            // before_module_node_id is absent from the answer, so it reads as 0, the default that
            // a missing key gives.
            Assert.Equal(0, response.before_module_node_id);

            update_task_dataPush push = new update_task_dataPush();
            // The push uses camelCase keys (arrTaskId, taskNodeId) and "event". The checks below
            // expect these to land in the snake_case fields and in eventName.
            push.DeSerialize(JsonMapper.ToObject("{\"event\":\"unlock\",\"data\":{\"arrTaskId\":[\"1002\"],\"arrTaskInst\":[{\"id\":9,\"taskNodeId\":201,\"taskNodeStatus\":1}]}}"));
            Assert.Equal("unlock", push.eventName);
            Assert.Equal(new List<string> { "1002" }, push.data.arr_task_id);
            Assert.Equal(201, push.data.arr_task_inst[0].taskNodeId);
            Assert.Equal(1, push.data.arr_task_inst[0].taskNodeStatus);
        }

        [Fact]
        public void TaskBase_FinishedTaskNeverGoesBackToStart()
        {
            TaskBase task = new TaskBase { StartProcess = new RecordingProcess(), FinishProcess = new RecordingProcess() };
            task.CurrentState = TASKSTATE.FINISH;
            // A task that is already at FINISH must ignore a later START, so this assignment has
            // no effect.
            task.CurrentState = TASKSTATE.START;
            Assert.Equal(TASKSTATE.FINISH, task.CurrentState);

            // Asking for the START process is refused as well. No process is entered, so
            // CurrentProcess stays null.
            task.ChangeToProcess(TASKSTATE.START);
            Assert.Equal(TASKSTATE.FINISH, task.CurrentState);
            Assert.Null(task.CurrentProcess);
        }

        [Fact]
        public void TaskBase_ChangeToProcessExitsOldAndEntersNew()
        {
            RecordingProcess start = new RecordingProcess();
            RecordingProcess finish = new RecordingProcess();
            TaskBase task = new TaskBase { StartProcess = start, FinishProcess = finish };

            // START enters the start process. Switching to FINISH then exits it and enters the
            // finish process.
            task.ChangeToProcess(TASKSTATE.START);
            task.ChangeToProcess(TASKSTATE.FINISH);

            // The new process gets OnEnter and then one OnUpdate at the switch. The old one gets
            // OnExit only when it is replaced, which is why finish has no exit.
            Assert.Equal(new List<string> { "enter", "update", "exit" }, start.Calls);
            Assert.Equal(new List<string> { "enter", "update" }, finish.Calls);
            Assert.Same(finish, task.CurrentProcess);
            // The process is handed its owning task when it is entered.
            Assert.Same(task, finish.taskBase);
            Assert.Equal(TASKSTATE.FINISH, task.CurrentState);
        }

        [Fact]
        public void SortTask_FinishFirstThenHigherStateThenLowerNodeId()
        {
            List<TaskBase> list = new List<TaskBase>
            {
                new TaskBase { TaskTempleteNodeId = 5, CurrentState = TASKSTATE.UNLOCK },
                new TaskBase { TaskTempleteNodeId = 4, CurrentState = TASKSTATE.START },
                new TaskBase { TaskTempleteNodeId = 3, CurrentState = TASKSTATE.RECEIVEDAWARD },
                new TaskBase { TaskTempleteNodeId = 2, CurrentState = TASKSTATE.UNLOCK },
                new TaskBase { TaskTempleteNodeId = 1, CurrentState = TASKSTATE.FINISH },
            };

            // Trace: node 1 is FINISH, so it leads, even ahead of node 3's RECEIVEDAWARD. Nodes 3
            // and then 4 follow by falling state. Nodes 2 and 5 share UNLOCK, so the lower node id
            // goes first, giving 1, 3, 4, 2, 5.
            FullTaskInfo.sortTask(list);

            Assert.Equal(new[] { 1, 3, 4, 2, 5 }, list.ConvertAll(p => p.TaskTempleteNodeId));
        }

        [Fact]
        public void ReflectionHelper_CreatesByNameInBothForms()
        {
            // Two-argument form: the full type name and the assembly name.
            Assert.IsType<ProcessBase>(ReflectionHelper.CreateInstance<ProcessBase>("AlroNo.ProcessBase", "TaskSystem"));
            // Three-argument form: assembly, namespace and class name, here finding a class in the
            // test assembly.
            Assert.IsType<RecordingProcess>(ReflectionHelper.CreateInstance<ProcessBase>("TaskSystem.Tests", "TaskSystem.Tests", "RecordingProcess"));
            // An unknown class gives null rather than an exception.
            Assert.Null(ReflectionHelper.CreateInstance<ProcessBase>("TaskSystem", "AlroNo", "NoSuchProcess"));
        }

        [Fact]
        public void ZFile_SavedTextReadsBackWithCrLf_MissingFileGivesEmpty()
        {
            // A fresh name in the temp folder keeps runs from colliding. The finally block removes
            // the file even when an assert fails.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            try
            {
                // SaveToFile gives back the path it wrote.
                Assert.Equal(path, ZFile.SaveToFile("first\nsecond\r\nthird", path));
                // A bare \n is written as \r\n, while an existing \r\n is kept as it is and not
                // doubled.
                Assert.Equal("first\r\nsecond\r\nthird", ZFile.fileToString(path));
            }
            finally
            {
                File.Delete(path);
            }

            // Reading a file that no longer exists gives an empty string, not an exception.
            Assert.Equal("", ZFile.fileToString(path));
        }

        [Fact]
        public void MessageHelper_ReachesListenersOfTheNameOnly()
        {
            List<object> started = new List<object>();
            List<object> finished = new List<object>();
            Action<object> onStart = started.Add;
            Action<object> onFinish = finished.Add;
            // Two names are registered, so the check below shows that a broadcast reaches only the
            // listeners of its own name.
            MessageHelper.AddListener(TaskEvent.TASKEVENT_START, onStart);
            MessageHelper.AddListener(TaskEvent.TASKEVENT_FINISH, onFinish);

            // 101 reaches onStart. 102 goes out after onStart is removed, so it reaches nobody.
            MessageHelper.BroadcastMsg(TaskEvent.TASKEVENT_START, 101);
            MessageHelper.RemoveListener(TaskEvent.TASKEVENT_START, onStart);
            MessageHelper.BroadcastMsg(TaskEvent.TASKEVENT_START, 102);
            // Removing both listeners keeps the shared MessageHelper from calling into these lists
            // during later tests.
            MessageHelper.RemoveListener(TaskEvent.TASKEVENT_FINISH, onFinish);

            Assert.Equal(new List<object> { 101 }, started);
            Assert.Empty(finished);
        }
    }
}
