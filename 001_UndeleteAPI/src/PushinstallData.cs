/*
 * Describes one push-install job: target computer, domain, credentials, source and install
 * directories, the requested InstallActions value, a cancel flag, an InstallResults code and a
 * PushinstallCallback. Each PIData draws a distinct installHandle from a static counter shared by
 * all instances.
 */
using System;

namespace Undelete.API 
{
    public enum InstallResults
    {
        INTSALL_SUCCESS = 0,
        NEEDCRED = 1,
        ALREADY_INSTALLED = 2,
        NOPRODUCTTOREMOVE = 3,
        GUI_UP = 5,
        CANNOT_ACCESS_TEMP = 6,
        NTSERVER = 4,
        ERROR_SETUP_NOT_FOUND = 98,
        FAILURE = 99,
        UNKNOWNFAILURE = 100,// highest Number
    }


    public enum Platform
    {
        x86 = 1,
        x64 = 2,
    }

    public enum InstallActions
    {
        DOINSTALL_CLIENT,
        DOINSTALL_CLIENT_NOAD,
        DOINSTALL_PRO,
        DOINSTALL_SERVER,
        DOREMOVE
    }

    public class PIData
    {
		public string computerName, domainName, userName, pwd, sourceDir, installDir;
        public InstallActions action;
		public PushinstallCallback callBack;
		public InstallResults result;
		public int installHandle;
		public bool bCancelled;

        public PIData()
        {
            computerName = "";
            domainName = "";
            userName = "";
            pwd = "";
            sourceDir = "";
            installDir = "";
            action = InstallActions.DOINSTALL_PRO;
            // Defaults to UNKNOWNFAILURE rather than 0, which is success, until a result is
            // stored.
            result = InstallResults.UNKNOWNFAILURE;
            callBack = null;
            bCancelled = false;

            // Reading and incrementing under one lock keeps concurrent constructors from sharing a
            // handle: the first PIData gets 1, the next 2.
            lock (handleSyncObject)
            {
                installHandle = installHandleSeed++;
                }
            }
                                
        static int installHandleSeed = 1;
        static Object handleSyncObject = new Object();
        }


	}
