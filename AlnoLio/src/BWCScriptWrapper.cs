/*
 * Compiles the JScript text of a ccscript XML element into an in-memory assembly and calls its
 * methods by reflection. getJSCode wraps the text in a class IWrapper, and compile passes that
 * source to the provider and keeps the results. isValid, callMethod and hasMethodDef act only
 * after a compile has run without errors. One IWrapper instance is created on the first call and
 * reused for later calls.
 */
using System;
using System.Xml.Serialization;
using System.CodeDom.Compiler;
using System.Text;
using System.Reflection;
using Microsoft.CSharp;

namespace AlnoLio
{
	[XmlRootAttribute( "ccscript", Namespace = BWXmlNamespace.EXTENDED_HTML,
		IsNullable=false )]
	[XmlTypeAttribute( Namespace=BWXmlNamespace.EXTENDED_HTML, TypeName="ccscript")]
	public class BWCScriptWrapper {

		/// <summary>
		/// Can be null, in which case init compiles nothing and the wrapper stays invalid.
		/// </summary>
		private CodeDomProvider _cdp = BWScriptWrapper.createProvider( "js" );
		private CompilerParameters _cp = new CompilerParameters();
		private StringBuilder _codeBuffer = new StringBuilder();
		private CompilerResults _cres = null;
		private object _instance = null;

		[XmlText()]
		public string _content;

		[XmlAttribute()]
		public string copts;

		public void init( BWElement owner ) {
			if( _content != null && _cdp != null ) {
				if( !compile() ) {
					StringBuilder sb = new StringBuilder( "[JScript:" );
					foreach( CompilerError err in _cres.Errors ) {
						sb.AppendFormat( "Line:{0} Col:{1} {2}{3}", err.Line, err.Column,
							err.ErrorText, Environment.NewLine );
					}
					BWLog.error( sb.ToString(), null );
				}
			}
		}

		public bool isValid() {
			return _cres != null && !_cres.Errors.HasErrors;
		}

		public bool compile() {
			_cres = _cdp.CompileAssemblyFromSource( _cp, getJSCode() );
			return !_cres.Errors.HasErrors;
		}

		public string getJSCode() {
			// Clearing the shared buffer stops repeated calls from appending onto earlier code.
			_codeBuffer.Length = 0;
			_codeBuffer.AppendLine( "internal class IWrapper {" );
			_codeBuffer.AppendLine( "var self = null;" );
			_codeBuffer.AppendLine( _content );
			_codeBuffer.AppendLine( "}" );
			return _codeBuffer.ToString();
		}

		private void setSelf( BWElement elem ) {
			if( isValid() ) {
			}
		}

		public CompilerErrorCollection getErrors() {
			if( _cres != null )
				return _cres.Errors;
			else
				return new CompilerErrorCollection();
		}

		public object callMethod( string method, params object[] args ) {
			if( isValid() ) {
				Type elemType = _cres.CompiledAssembly.GetType( "IWrapper" );
				// Created lazily, so a script that is never called costs no instance; later calls
				// share its fields, including self.
				if( _instance == null )
					_instance = Activator.CreateInstance( elemType );
				MethodInfo mi = elemType.GetMethod( method );
				return mi.Invoke( _instance, args );
			}
			else
			    return null;
		}

		public bool hasMethodDef( string method ) {
			return getMethodInfo( method ) != null;
		}

		private MethodInfo getMethodInfo( string method ) {
			if( isValid() ) {
				Type elemType = _cres.CompiledAssembly.GetType( "IWrapper" );
				return elemType.GetMethod( method );
			}
			else
				return null;
		}
	}
}
