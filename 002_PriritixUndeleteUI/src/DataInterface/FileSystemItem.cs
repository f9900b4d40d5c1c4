/*
 * Immutable description of a file-system entry by name, type and computer, plus a connection flag.
 * The first two constructors always mark the item as connected with status 0. The third always
 * makes a network share and takes its connection and status from the arguments.
 */
using System;

namespace Priritix.Undelete.UI.DataInterface
{
    public class FileSystemItem
    {
        public string Name { get; private set; }
        public string ComputerName { get; private set; }
        public FileSystemObjectType Type { get; private set; }
        public bool IsConnected { get; private set; } 

        uint Status { get; set; } 

        public FileSystemItem(string name, FileSystemObjectType type)
        {
            Name = name;
            Type = type;
            // Empty string, not null, when no computer is given.
            ComputerName = "";
            IsConnected = true;
            Status = 0; 
        }

        public FileSystemItem(string computerName, string name, FileSystemObjectType type)
        {
            Name = name;
            Type = type;
            ComputerName = computerName;
            IsConnected = true;
            Status = 0; 
        }

        public FileSystemItem(string name, string computerName, bool connected, uint status)
        {
            Name = name;
            Type = FileSystemObjectType.NetworkShare;
            ComputerName = computerName;
            IsConnected = connected;
            Status = status; 
        }

        public override string ToString()
        {
            return string.Format("File system item: Name: {0}; Type: {1}", Name, Type);
        }

    }
}
