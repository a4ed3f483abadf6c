/*
 * A command-line tool that adds a certificate file to the local machine's personal store, removes
 * it from that store, or writes the file's thumbprint to a fixed file in the working directory.
 * Main picks the action from the first argument (-r, -g or -d) and passes the file path and an
 * optional password to the matching method. Each action loads the certificate from the file
 * afresh, and every failure ends in exit code 1.
 */
namespace TALBEZO.AS.Common.Cert {
	using System;
	using System.Security.Cryptography.X509Certificates;
	using System.IO;
	
	internal class Certificate {
		public static int Main(string[] args){
			// A flag and a path are both needed, so no arguments or a lone flag fail here before
			// the flag is read.
			if(args.Length<=1){
					Console.Error.WriteLine("Argument Error!");
					return 1;
			}
			try{
				if(args[0]=="-r"){
					if(args.Length==3){
						RegCert(args[1], args[2]);
					}else if(args.Length==2){
						RegCert(args[1]);
					}else{
						Console.Error.WriteLine("Argument Error!");
						return 1;
					}
				}else if(args[0]=="-g"){
					if(args.Length==3){
						GetThumb(args[1], args[2]);
					}else if(args.Length==2){
						GetThumb(args[1]);
					}else{
						Console.Error.WriteLine("Argument Error!");
						return 1;
					}
				}else if(args[0]=="-d"){
					if(args.Length==3){
						DeleteCert(args[1],args[2]);
					}else if(args.Length==2){
						DeleteCert(args[1]);
					}else{
						Console.Error.WriteLine("Argument Error!");
						return 1;
					}
				}else{
					Console.Error.WriteLine("Argument Error!");
					return 1;
				}
			}catch(Exception e){
				// The listed types get the "Error!" heading and any other exception gets
				// "Unexpected Error!". Both print the type, message and stack trace and return 1.
				if(e is System.Security.Cryptography.CryptographicException  ||
						e is System.ArgumentNullException ||
						e is System.ArgumentException||
						e is System.IO.DirectoryNotFoundException||
						e is System.IO.IOException||
						e is System.Security.SecurityException){
					Console.Error.WriteLine("Error!\n{0}\n{1}{2}",e.GetType(),e.Message,e.StackTrace);	
				}else{
					Console.Error.WriteLine("Unexpected Error!\n{0}\n{1}{2}",e.GetType(),e.Message,e.StackTrace);	
				}
				return 1;
			}
			return 0;
		}
	
		private static void RegCert(string certName,string password){
			X509Certificate2 cert;
			// An empty password, which the one-argument overload passes, loads the file with
			// default flags. Otherwise the key goes into the machine key set and is persisted.
			if(password==""){
				cert=new X509Certificate2(certName);
			}else{
				cert=new X509Certificate2(certName,password,
				X509KeyStorageFlags.MachineKeySet|X509KeyStorageFlags.Exportable|X509KeyStorageFlags.PersistKeySet);
			}
			X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
			store.Open(OpenFlags.ReadWrite);
			store.Add(cert);
			store.Close();
		}
		private static void RegCert(string certName){
			RegCert(certName,"");
		}
		/// <summary>
		/// Unlike RegCert, this passes an empty password straight to the constructor. The
		/// thumbprint replaces any earlier content of ElneVik.tmp in the current directory.
		/// </summary>
		private static void GetThumb(string certName,string password){
			X509Certificate2 cert=new X509Certificate2(certName,password);
			File.WriteAllText("ElneVik.tmp",cert.Thumbprint);
		}
		private static void GetThumb(string certName){
			X509Certificate2 cert=new X509Certificate2(certName);
			File.WriteAllText("ElneVik.tmp",cert.Thumbprint);
		}
		private static void DeleteCert(string certName,string password){
			X509Certificate2 cert;
			if(password==""){
				cert=new X509Certificate2(certName);
			}else{
				cert=new X509Certificate2(certName,password,
				X509KeyStorageFlags.MachineKeySet|X509KeyStorageFlags.Exportable|X509KeyStorageFlags.PersistKeySet);
			}
			X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
			store.Open(OpenFlags.ReadWrite);
			// Remove uses the certificate loaded from the file to find the store entry, so the
			// file that was registered names the entry to delete.
			store.Remove(cert);
			store.Close();
		}
		private static void DeleteCert(string certName){
			DeleteCert(certName,"");
		}
	}
}
