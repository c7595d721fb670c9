/*
 * Pairs a user compound type with its ordered field layouts, vector number and runtime key and
 * record list. The record's size and field array both come from the layouts in list order, and
 * each layout carries its own index parameters.
 */
using System;
using System.Collections.Generic;

using Alrivio.Util;
using Alrivio.Local2;

namespace Alrivio.Local3
	{
	[Serializable()]
	internal class AxTypeLayout
		{
		public AxCompoundType UserType;
		public short Size
			{
			get
				{
				// Size assumes the last layout ends furthest, e.g. offset 12 plus size 8 gives 20.
				if ( FieldLayouts.Count == 0 )
					throw new Exception( "JEDU*" );
				AxFieldLayout fl = FieldLayouts[FieldLayouts.Count - 1];
				return ( short ) ( fl.Field.Offs + fl.Field.Size );
				}
			}
		public short Vno;
		/// <summary>
		/// Key and Mainlist are not serialized, so they come back as 0 and null.
		/// </summary>
		[NonSerialized]
			public int Key;
		[NonSerialized]
			public AxRecList Mainlist = null;
		public List<AxFieldLayout> FieldLayouts;

		// For use with the record code
		public AxField[] FieldArray
			{
			get
				{
				AxField[] list = new AxField[FieldLayouts.Count];
				for ( int i = 0; i < FieldLayouts.Count; i++ )
					{
					list[i] = FieldLayouts[i].Field;
					}
				return list;
				}
			}

		public bool DependsOnType( string name, bool countContains, bool countReference )
			{
			foreach ( AxProperty prop in UserType.Properties )
				{
				if ( prop.TypeName == name )
					{
					if ( countContains && !prop.IsReference )
						return true;
					if ( countReference && prop.IsReference )
						return true;
					}
				}
			return false;
			}
		}

	[Serializable()]
	internal class AxFieldLayout
		{
		public AxFieldLayout Clone()
			{
			// Shallow copy: Field, Property and IndexList stay shared.
			AxFieldLayout c = (AxFieldLayout)this.MemberwiseClone();
			return c;
			}
		public string Name;
		public AxField Field;

		public AxProperty Property;
		public AxPrimitive ExtPrimitive;//for reference types, this is the Primitive type of the target type

		//index pars:
		public short IndexVno;
		public int IndexAge;								
		[NonSerialized]
		public AxRecList IndexList = null;
		}
	}
