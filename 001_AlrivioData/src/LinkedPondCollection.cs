/*
 * Keeps the ponds that one root pond links to, opening each linked pond read-only and making it
 * reachable by axis ID. Direct links are SysAxisLink records stored in the root pond, and
 * rebuildAllLinks turns them into LinkItem entries. It also pulls in, as indirect entries, the
 * links that each opened pond holds in its own collection. SaveLink and DeleteLink both rebuild
 * the list, reusing ponds that are already open and closing those no longer referenced; CloseAll
 * releases the rest. Lookups by ID use exact string comparison.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Alrivio.Util;

namespace Alrivio.Data
{
    public class LinkedPondCollection
    {
        private AxPond rootPond;
        /// <summary>
        /// Local type used to delete link records; the constructor fills it from the root pond.
        /// </summary>
        private AxCompoundType axislinkType;
        /// <summary>
        /// The stored link records, including ones made by CreateLink that are not yet saved.
        /// </summary>
        private List<SysAxisLink> directLinks = new List<SysAxisLink>();
        /// <summary>
        /// Derived entries, rebuilt from directLinks. Each direct entry is followed by the indirect
        /// entries it contributed.
        /// </summary>
        private List<LinkItem> allLinks = new List<LinkItem>();

        public LinkedPondCollection(AxPond pond, List<SysAxisLink> linksA)
        {
            rootPond = pond;
            axislinkType = pond.GetLocalAxisType("^axislink");
            foreach (SysAxisLink a in linksA)
            {
                directLinks.Add(a);
            }
            rebuildAllLinks();
        }

        /// <summary>
        /// The root pond's own ID comes first when requested. Entries with no ID or no open pond
        /// are left out unless includeErrors is set.
        /// </summary>
        public string[] GetLinkedAxisIDs(bool includeErrors, bool includeThisPond)
        {
            List<string> keys = new List<string>();
            if (includeThisPond) keys.Add(rootPond.AxisID);
            foreach (LinkItem it in allLinks)
            {
                if (includeErrors || it.IsValid) keys.Add(it.LinkedAxisID);
            }
            return keys.ToArray();
        }

        public SysAxisLink GetLink(string axisID)
        {
            foreach (SysAxisLink link in directLinks)
            {
                if (axisID.Equals(link.AxisID)) return link;
            }
            return null;
        }

        /// <summary>
        /// The new link gets an empty AxisID and does not reach allLinks until SaveLink triggers a
        /// rebuild.
        /// </summary>
        public SysAxisLink CreateLink()
        {
            SysAxisLink link = new SysAxisLink(rootPond, rootPond.GetLocalAxisType("^axislink"), null);
            directLinks.Add(link);
            link.AxisID = "";
            return link;
        }

        /// <summary>
        /// After removal, no new entry can reuse the old entry's pond, so the rebuild closes it.
        /// </summary>
        public void DeleteLink(SysAxisLink link)
        {
            rootPond.DeleteFish(this.axislinkType, link.AxisKey);
            directLinks.Remove(link);
            rebuildAllLinks();
        }

        public void SaveLink(SysAxisLink link)
        {
            // Normalizes the ID, for example " ab1 " becomes "AB1", before saving and rebuilding.
            link.AxisID = link.AxisID.Trim().ToUpper();
            link.Save(rootPond, rootPond.GetLocalAxisType("^axislink"));
            rebuildAllLinks();
        }

        public AxPond GetLinkedPond(string axisID)
        {
            foreach (LinkItem it in allLinks)
            {
                if (it.LinkedAxisID.Equals(axisID)) return it.Pond;
            }
            return null;
        }

        public bool GetLinkDisplayInfo(string ID, out string status, out string connection)
        {
            foreach (LinkItem it in allLinks)
            {
                if (it.LinkedAxisID.Equals(ID))
                {
                    status = it.StatusMessage;
                    connection = it.LinkTypeMessage;
                    return true;
                }
            }
            status = "Not found";
            connection = "";
            return false;
        }

        public bool GetLinkUserInfo(string ID, out string user, out string password)
        {
            foreach (LinkItem it in allLinks)
            {
                if (it.LinkedAxisID.Equals(ID))
                {
                    user = it.User;
                    password = it.Password;
                    return true;
                }
            }
            user = "";
            password = "";
            return false;
        }

        /// <summary>
        /// Only direct entries are closed. Indirect entries carry Pond references copied from
        /// another collection's items. The entries themselves stay in allLinks.
        /// </summary>
        public void CloseAll()
        {
            foreach (LinkItem it in allLinks)
            {
                if (it.Pond != null && it.IsDirect) closeLinkedPond(it);
            }
        }

        private void rebuildAllLinks()
        {
            // The previous entries are kept so their open ponds can be reused. Any entry left in
            // this list at the end is closed.
            List<LinkItem> oldLinkItems = allLinks;
            allLinks = new List<LinkItem>();
            foreach (SysAxisLink dlnk in directLinks)
            {
                LinkItem lit = new LinkItem();
                allLinks.Add(lit);
                lit.LinkedAxisID = dlnk.AxisID;
                lit.IsDirect = true;
                lit.LinkType = dlnk.LinkType;
                lit.Password = dlnk.Password;
                lit.PathOrHost = dlnk.PathOrHost;
                lit.Port = dlnk.Port;
                lit.User = dlnk.User;
                // LinkType 3 connects to host and port, 2 reads the server address from a file at
                // PathOrHost, and any other value opens a local pond file.
                if (lit.LinkType == 3)
                {
                    lit.LinkTypeMessage = "Server tcp://" + lit.PathOrHost + ":" + lit.Port + ", User: " + lit.User;
                }
                else if (lit.LinkType == 2)
                {
                    lit.LinkTypeMessage = "Server identified in " + lit.PathOrHost + ", User: " + lit.User;
                }
                else
                {
                    lit.LinkTypeMessage = "File " + lit.PathOrHost;
                }
                // An old entry is reused only if it is direct, still has a pond, and has the same
                // PathOrHost and ID. If several match, the last one wins.
                LinkItem oldLit = null;
                foreach (LinkItem it in oldLinkItems)
                {
                    if (it.Pond != null && it.IsDirect && it.PathOrHost.Equals(lit.PathOrHost) && it.LinkedAxisID.Equals(lit.LinkedAxisID))
                    {
                        oldLit = it;
                    }
                }
                if (oldLit == null)
                {
                    // We hadn't seen this before - open it.
                    openLinkedPond(lit);
                }
                else
                {
                    // We already had this one, don't bother opening it
                    lit.Pond = oldLit.Pond;
                    lit.StatusCode = oldLit.StatusCode;
                    lit.StatusMessage = oldLit.StatusMessage;
                    // Removing the reused entry stops the closing loop at the end from closing a
                    // pond that is still in use.
                    oldLinkItems.Remove(oldLit);
                }
                // The opened pond's own link collection supplies further ponds reachable through
                // this one.
                if (lit.Pond != null && lit.Pond.LinkedPonds != null)
                {
                    // Figure out which ones others link that this doesn't...
                    LinkedPondCollection otherLinks = lit.Pond.LinkedPonds;
                    foreach (LinkItem otherLit in otherLinks.allLinks)
                    {
                        bool alreadyHave = false;

                        // Duplicates are checked only against entries added so far. A direct link
                        // processed later is not compared with these indirect entries.
                        foreach (LinkItem it in allLinks)
                        {
                            if (it.LinkedAxisID.Equals(otherLit.LinkedAxisID)) alreadyHave = true;
                        }
                        if (!alreadyHave)
                        {
                            // Always use one that we already have...
                            LinkItem notDirectLinkItem = otherLit.Clone();
                            notDirectLinkItem.IsDirect = false;
                            notDirectLinkItem.LinkedViaAxisID = lit.LinkedAxisID;
                            notDirectLinkItem.LinkTypeMessage = "Linked through " + lit.LinkedAxisID;
                            allLinks.Add(notDirectLinkItem);
                        }
                    }
                }
            }
            // Old direct entries that were not reused are no longer referenced, so their ponds are
            // closed here.
            foreach (LinkItem it in oldLinkItems)
            {
                if (it.Pond != null && it.IsDirect) closeLinkedPond(it);
            }
        }

        private void openLinkedPond(LinkItem it)
        {
            // Precondition: the entry must not already hold a pond.
            if (it.Pond != null) throw new Exception("internal &yscg1");
            if (it.LinkType == 2 || it.LinkType == 3)
            {
                try
                {
                    string hostToConnect = it.PathOrHost;
                    int portToConnect = int.Parse(it.Port);
                    if (it.LinkType == 2)
                    {
                        try
                        {
                            StreamReader sr = new StreamReader(it.PathOrHost);
                            String redir = sr.ReadLine();
                            sr.Close();
                            // The redirect file's first line is split at its first colon. For
                            // example, "srv:7000" gives host "srv" and port 7000. Any read or
                            // parse failure becomes the single format message.
                            int colonix = redir.IndexOf(':');
                            if (colonix < 0) throw new Exception();
                            hostToConnect = redir.Substring(0, colonix);
                            portToConnect = int.Parse(redir.Substring(colonix + 1));
                        }
                        catch
                        {
                            throw new Exception("Server redirect file not found or bad format");
                        }
                    }
                    it.Pond = new AxRemotePond(hostToConnect, portToConnect, it.LinkedAxisID, true, true); // readonly access to it
                    it.StatusCode = 2;
                    it.StatusMessage = "OK";
                }
                catch (Exception e)
                {
                    // Status codes are 0 for closed, 1 for failed and 2 for open. On failure Pond
                    // stays null, so IsValid is false but the entry remains listed.
                    it.StatusCode = 1;
                    it.StatusMessage = e.Message;
                }
            }
            else
            {
                try
                {
                    it.Pond = new AxLocalPond(it.PathOrHost, true); // readonly access to it
                    it.StatusCode = 2;
                    it.StatusMessage = "OK";
                    // For file links, the ID is replaced by the opened pond's own AxisID. Reuse in
                    // rebuildAllLinks then needs the stored ID to equal it.
                    it.LinkedAxisID = it.Pond.AxisID;
                }
                catch (Exception e)
                {
                    it.StatusCode = 1;
                    it.StatusMessage = e.Message;
                }
            }
        }

        private void closeLinkedPond(LinkItem it)
        {
            if (it.Pond == null) throw new Exception("internal &yscg2");
            // If the entry refers to the root pond, it is only detached and not closed.
            if (it.Pond != rootPond)
            {
                if (it.Pond.Closed) throw new Exception("internal 4FC*");
                it.Pond.Close();
            }
            it.Pond = null;
            it.StatusCode = 0;
            it.StatusMessage = "Closed";
        }

        private class LinkItem
        {
            public bool IsDirect;
            public string LinkedViaAxisID;
            public AxPond Pond;
            public int StatusCode;
            public string StatusMessage;
            public string LinkTypeMessage;
            public string LinkedAxisID;
            public int LinkType;
            public string PathOrHost;
            public string Port;
            public string User;
            public string Password;
            /// <summary>
            /// MemberwiseClone copies all fields, so the copy refers to the same Pond object.
            /// </summary>
            internal LinkItem Clone()
            {
                LinkItem clx = (LinkItem)MemberwiseClone();
                return clx;
            }
            /// <summary>
            /// Valid means the entry has a non-empty ID and an open pond.
            /// </summary>
            public bool IsValid
            {
                get
                {
                    return LinkedAxisID != null
                        && LinkedAxisID.Length > 0
                        && Pond != null;
                }
            }
        }
    }
}
