using System;
using System.Collections;
using System.Collections.Generic;
using Alrivio.Util;

namespace Alrivio.Data
{
    /// <summary>
    /// PLACEHOLDER so that Alrivio.Data compiles (LinkedPondCollection and RemotePondPool create
    /// AxRemotePond): the pond reached through a server belongs to the server issue, which
    /// replaces this whole file. Until then a connection is refused.
    /// </summary>
    public class AxRemotePond : AxPond
    {
        public AxRemotePond(string host, int port, string axisID, bool readOnly, bool guest)
        {
            throw notAvailable();
        }

        private static Exception notAvailable()
        {
            return new NotSupportedException("Connecting to a server is not available in this build");
        }

        public void Authenticate(string user, string password, out bool superAdmin) { throw notAvailable(); }
        public bool IsConnectionActive() { throw notAvailable(); }

        public override string AxisID { get { throw notAvailable(); } set { throw notAvailable(); } }
        public override bool Closed { get { throw notAvailable(); } }
        public override void Close() { throw notAvailable(); }
        public override short TypesVersion { get { throw notAvailable(); } }
        public override string[] GetLocalTypeNames(bool includeSystemTypes) { throw notAvailable(); }
        public override AxCompoundType GetLocalAxisType(string name) { throw notAvailable(); }
        public override List<AxFieldInfo> GetFieldInfo(AxCompoundType t) { throw notAvailable(); }
        public override AxCompoundType AddType(AxProposedCompoundType t) { throw notAvailable(); }
        public override AxTypeChangeInfo AnalyzeChangeType(AxCompoundType oldt, AxProposedCompoundType newt) { throw notAvailable(); }
        public override AxCompoundType ChangeType(AxCompoundType oldt, AxProposedCompoundType newt, AxTypeChangeInfo defaultValues, IProgressVisualizer progress) { throw notAvailable(); }
        public override void ChangePropertyNames(AxCompoundType t, List<string> oldnames, List<string> newnames) { throw notAvailable(); }
        public override void DeleteType(AxCompoundType t) { throw notAvailable(); }
        public override void RenameType(AxCompoundType t, string newName, string newComment, Dictionary<string, string> newTypeData) { throw notAvailable(); }
        public override Hashtable CreateFish(AxCompoundType t) { throw notAvailable(); }
        public override Hashtable LoadFish(AxCompoundType t, int key) { throw notAvailable(); }
        public override bool SaveFish(AxCompoundType t, Hashtable fish) { throw notAvailable(); }
        public override void DeleteFish(AxCompoundType t, int key) { throw notAvailable(); }
        public override void WarnBulkSave(AxCompoundType t, int count) { throw notAvailable(); }
        public override AxDataTable SimpleLoad(AxFishnet net, AxParameterShed paramShed, IProgressVisualizer progress) { throw notAvailable(); }
        public override bool HasRight(string typeName, RightKind kind) { throw notAvailable(); }
    }
}
