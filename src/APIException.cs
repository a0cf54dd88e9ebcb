/*
 * Carries an error code and a description for service failures, with a static table that maps each
 * known code to its text. The static constructor fills the table once, before the type is first
 * used. The one-argument constructor looks up its description in that table, while the
 * two-argument one keeps the caller's text as given. getMessage joins the code and the description
 * with a colon.
 */
using System;
using System.Collections;

namespace Provisioning_Utils
{
	/// <summary>
	/// A custom exception class that contains API error codes and their meaning.
	/// These exceptions are thrown to the users when there is any error in service execution.
	/// </summary>
	public class APIException: Exception
	{
		/// <summary>
		/// Both fields stay null here, so getMessage returns just ":".
		/// </summary>
		public APIException()
		{
		}
		/// <summary>
		/// If the code is not in the table, the description becomes the fallback text from
		/// getErrorDescription instead of failing.
		/// </summary>
		public APIException(string code)
		{
			errorCode=code;
			errorDesc=getErrorDescription(code);
		}
		public APIException(string code, string desc)
		{
			errorCode=code;
			errorDesc=desc;
		}
		public string getErrorCode()
		{
			return errorCode;
		}
		public string getMessage()
		{
			return errorCode+":"+errorDesc;
		}
		public string getErrorDescription()
		{
			return errorDesc;
		}
		/// <summary>
		/// Hashtable returns null for a missing key, and that null check is what separates unknown
		/// codes from known ones. The fallback appends the code with no space, so "X1" gives
		/// "...errorCodeX1".
		/// </summary>
		public static string getErrorDescription(string errorCode)
		{
			if (errorDescriptionHash[errorCode]!=null)
			{
				return(string)errorDescriptionHash[errorCode];
			}
			return "No description Available for the specific errorCode"+errorCode;
		}


		private string errorCode;
		private string errorDesc;
		/// <summary>
		/// Shared by all instances, filled only in the static constructor, and read-only in use
		/// after that.
		/// </summary>
		private static Hashtable errorDescriptionHash=new Hashtable();
		public static string U101="U101";
		public static string U102="U102";
		public static string U103="U103";
		public static string U104="U104";
		public static string U105="U105";
		public static string U106="U106";
		public static string U107="U107";
		public static string U108="U108";
		public static string U109="U109";
		public static string U110="U110";
		public static string U111="U111";
		public static string U112="U112";
		public static string U113="U113";
		public static string U114="U114";
		/// <summary>
		/// These hold "0101" and "0102", starting with the digit zero, so those strings, not the
		/// field names, are the table keys.
		/// </summary>
		public static string O101="0101";
		public static string O102="0102";

		public static string API100="API100";
		public static string API101="API101";
		public static string API102="API102";
		public static string API103="API103";
		public static string API104="API104";
		public static string API105="API105";
		public static string API106="API106";
		public static string API107="API107";
		public static string API108="API108";
		public static string API109="API109";


		/// <summary>
		/// Hashtable.Add throws on a duplicate key, so every code value must be distinct, or type
		/// initialization fails with a TypeInitializationException.
		/// </summary>
		static APIException()
		{
			errorDescriptionHash.Add(U101,"User not found");
			errorDescriptionHash.Add(U102,"Email address not found");
			errorDescriptionHash.Add(U103,"Invalid user name");
			errorDescriptionHash.Add(U104,"Invalid Email ID");
			errorDescriptionHash.Add(U105,"User name already taken");
			errorDescriptionHash.Add(U106,"Email address already registered");
			errorDescriptionHash.Add(U107,"Invalid user object specifed");
		    errorDescriptionHash.Add(U108,"Invalid ticket");
		    errorDescriptionHash.Add(U109,"Invalid User IDs list");
			errorDescriptionHash.Add(U110,"Invalid Password");
			errorDescriptionHash.Add(U111,"Remote Account Creation failed");
			errorDescriptionHash.Add(U112,"@evdeza.com mail id cannot be added");
			errorDescriptionHash.Add(U113,"Either username or email address is mandatory for registration");
			errorDescriptionHash.Add(U114,"Terms and conditions were not accepted");
			errorDescriptionHash.Add(O101,"Domain name cannot be null");
			errorDescriptionHash.Add(O102,"No such domain");

			errorDescriptionHash.Add(API100,"Operation not allowed. Authorization failed");
			errorDescriptionHash.Add(API101,"API not enabled");
			errorDescriptionHash.Add(API102,"Error occured");
			errorDescriptionHash.Add(API103,"Invalid content type specified");
			errorDescriptionHash.Add(API104,"Invalid authorization header");
			errorDescriptionHash.Add(API105,"IP not allowed for API Invocation");
		    errorDescriptionHash.Add(API106,"APIKEY is invalid. APIKEY should be renewed.");
		    errorDescriptionHash.Add(API107,"Unsupported API.");
		    errorDescriptionHash.Add(API108,"Validation failed");
		    errorDescriptionHash.Add(API109,"Unsupported characters found");

		}
	}
}
