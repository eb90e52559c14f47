/*
 * Builds named pipe server and client streams for macOS or Windows from config objects, throwing
 * PlatformNotSupportedException elsewhere. With AllowMultipleUsers the macOS server gets the file
 * at pipeName opened to read and write for everyone, and the Windows server gets an ACL for
 * authenticated users plus the creator. Windows names are normalized on both sides so server and
 * client agree. The server branch detects macOS at runtime; the client branch relies on the
 * caller's IsMacOS flag.
 */
using System;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Mono.Unix;

namespace Briredex.NodeIpcSharp
{
    static class NamedPipeStreamFactory
    {
        public static NamedPipeServerStream FactoryNamedPipeServerStream(
            NamedPipeServerStreamConfig namedPipeStreamConfig)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                return FactoryNamedPipeServerStreamMac(namedPipeStreamConfig.PipeName,
                    namedPipeStreamConfig.PipeDirection, namedPipeStreamConfig.NumberOfServerInstances,
                    namedPipeStreamConfig.PipeTransmissionMode, namedPipeStreamConfig.PipeOptions,
                    namedPipeStreamConfig.InBufferSize, namedPipeStreamConfig.OutBufferSize,
                    namedPipeStreamConfig.AllowMultipleUsers);
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return FactoryNamedPipeServerStreamWindows(namedPipeStreamConfig.PipeName,
                    namedPipeStreamConfig.PipeDirection, namedPipeStreamConfig.NumberOfServerInstances,
                    namedPipeStreamConfig.PipeTransmissionMode, namedPipeStreamConfig.PipeOptions,
                    namedPipeStreamConfig.InBufferSize, namedPipeStreamConfig.OutBufferSize,
                    namedPipeStreamConfig.AllowMultipleUsers);
            }

            throw new PlatformNotSupportedException();
        }

        private static NamedPipeServerStream FactoryNamedPipeServerStreamMac(string pipeName,
            PipeDirection pipeDirection,
            int numberOfServerInstances, PipeTransmissionMode pipeTransmissionMode, PipeOptions pipeOptions,
            int inBufferSize,
            int outBufferSize, bool bAllowMultipleUsers)
        {
            // Created before the permission change below, which needs a file at pipeName to act
            // on.
            NamedPipeServerStream namedPipeServerStream = new NamedPipeServerStream(pipeName,
                pipeDirection,
                numberOfServerInstances, pipeTransmissionMode,
                pipeOptions, inBufferSize, outBufferSize);

            if (bAllowMultipleUsers)
            {
                // pipeName is taken as a file path here, and the mode set below applies to that
                // path.
                UnixFileInfo info = new UnixFileInfo(pipeName);
                // Read and write for user, group and other, mode 0666; no execute bits.
                info.FileAccessPermissions = FileAccessPermissions.UserRead | FileAccessPermissions.UserWrite |
                                             FileAccessPermissions.GroupRead | FileAccessPermissions.GroupWrite |
                                             FileAccessPermissions.OtherRead | FileAccessPermissions.OtherWrite;
            }

            return namedPipeServerStream;
        }

        private static NamedPipeServerStream FactoryNamedPipeServerStreamWindows(string pipeName,
            PipeDirection pipeDirection,
            int numberOfServerInstances, PipeTransmissionMode pipeTransmissionMode, PipeOptions pipeOptions,
            int inBufferSize,
            int outBufferSize, bool bAllowMultipleUsers)
        {
            // Left null when AllowMultipleUsers is false, so Create applies default pipe security.
            PipeSecurity? pipeSecurity = null;

            if (bAllowMultipleUsers)
            {
                pipeSecurity = new System.IO.Pipes.PipeSecurity();

                // The Authenticated Users well-known SID lets any logged-on account connect.
                SecurityIdentifier account = new SecurityIdentifier(
                    WellKnownSidType.AuthenticatedUserSid,
                    null);
                // SetAccessRule replaces any rule for this identity; on the fresh PipeSecurity it
                // just adds one.
                pipeSecurity.SetAccessRule(new PipeAccessRule(
                    account,
                    // Good enuff - https://msdn.microsoft.com/en-us/library/system.io.pipes.pipeaccessrights.aspx
                    PipeAccessRights.ReadWrite,
                    System.Security.AccessControl.AccessControlType.Allow));
                // The creating account keeps FullControl; User is asserted non-null to get its
                // SID.
                pipeSecurity.AddAccessRule(new PipeAccessRule(
                    WindowsIdentity.GetCurrent().User!,
                    PipeAccessRights.FullControl,
                    System.Security.AccessControl.AccessControlType.Allow));
            }

            // Done here rather than by the caller so macOS names keep their slashes.
            pipeName = NormalizeWindowsPipeName(pipeName);

            // Create takes the PipeSecurity argument, so the ACL is applied when the pipe is made.
            return NamedPipeServerStreamAcl.Create(pipeName, pipeDirection, numberOfServerInstances,
                pipeTransmissionMode, pipeOptions, inBufferSize, outBufferSize, pipeSecurity);
        }

        public static NamedPipeClientStream
            FactoryNamedPipeClientStream(NamedPipeClientStreamConfig namedPipeStreamConfig)
        {
            // Chosen by the caller's flag; a macOS caller that leaves IsMacOS false reaches the
            // Windows check and then the exception.
            if (namedPipeStreamConfig.IsMacOS)
            {
                return FactoryNamedPipeClientStreamMac(namedPipeStreamConfig.PipeName,
                    namedPipeStreamConfig.PipeDirection, namedPipeStreamConfig.PipeOptions);
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return FactoryNamedPipeClientStreamWindows(namedPipeStreamConfig.PipeName,
                    namedPipeStreamConfig.PipeDirection, namedPipeStreamConfig.PipeOptions);
            }

            throw new PlatformNotSupportedException();
        }

        private static NamedPipeClientStream FactoryNamedPipeClientStreamWindows(string pipeName,
            PipeDirection pipeDirection,
            PipeOptions pipeOptions)
        {
            // Same mapping as the server branch, so both ends reach one pipe name from the same
            // input.
            pipeName = NormalizeWindowsPipeName(pipeName);

            return new NamedPipeClientStream(".", pipeName, pipeDirection, pipeOptions);
        }

        private static NamedPipeClientStream FactoryNamedPipeClientStreamMac(string pipeName, PipeDirection pipeDirection,
            PipeOptions pipeOptions)
        {
            // Name passed unchanged, so a path-like name keeps its slashes.
            return new NamedPipeClientStream(".", pipeName, pipeDirection, pipeOptions);
        }

        /// <summary>
        /// Makes a slash-separated name usable on Windows: "/a/b/c" loses its first slash to
        /// "a/b/c", then becomes "a-b-c". Only one leading slash is dropped, so "//a" becomes "-a".
        /// </summary>
        private static string NormalizeWindowsPipeName(string pipeName)
        {
            if (pipeName.StartsWith("/"))
            {
                pipeName = pipeName.Remove(0, 1);
            }

            pipeName = pipeName.Replace('/', '-');
            return pipeName;
        }
    }
}
