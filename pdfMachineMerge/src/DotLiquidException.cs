/*
 * Exception for DotLiquid errors, whose ErrorMessage returns the base Message and whose
 * parameterless form uses an empty message.
 */
using System;
namespace pdfMachineMerge
{

		/// <summary>
		/// Class for handling DotLiquid exceptions.
		/// </summary>
        public class DotLiquidException : Exception
        {
				public string ErrorMessage
				{
						get { 
								if ( Message != null ) 
										return Message.ToString(); 
								return null;
						}
				}
				public DotLiquidException() : base( "" )
				{
				}
				public DotLiquidException( string errorMessage ) : base( errorMessage )
				{
				}
		}
}
