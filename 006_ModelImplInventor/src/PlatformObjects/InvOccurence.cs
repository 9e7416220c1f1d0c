using Inventor;
using Model.Impl.Inventor.Helpers;
using PRIBEREN.Model;
using PRIBEREN.Model.Data;
using PRIBEREN.Model.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Model.Impl.Inventor.PlatformObjects
{
	/// <summary>
	/// Pairs a PRIBEREN definition with an optional native ComponentOccurrence; a null NativeObj
	/// means the occurrence is not placed in an assembly.
	/// </summary>
	public class InvOccurence
	{
		#region Constructors

		internal InvOccurence(InvOccurenceDefinition definition, ComponentOccurrence occurrence)
		{
			object en = occurrence?.Enabled;
			this._Definition = definition;
			this.NativeObj = occurrence;
		}

		#endregion Constructors

		#region Fields

		private InvOccurenceDefinition _Definition;

		#endregion Fields

		#region Methods

		/// <summary>
		/// Получить PRIBEREN данные окказии
		/// </summary>
		/// <param name="occurrence"></param>
		/// <returns></returns>
		internal static IGenData GetGenData(ComponentOccurrence occurrence, bool createIfNotExists = true)
		{
			return AttributeHelper.GetGenData(occurrence, createIfNotExists);
		}

		/// <summary>
		/// Получить имя для окказии
		/// </summary>
		/// <param name="preferedName"></param>
		/// <returns></returns>
		internal static string GetNextFreeName(string preferedName, ComponentOccurrence occurrence, bool fistNameWithIndex)
		{
			IEnumerable<ComponentOccurrence> occurrences = occurrence.Parent.Occurrences.OfType<ComponentOccurrence>();

			List<string> occs()
			{
				return occurrences.Where(occ => occ != occurrence).Select(occ => occ.Name).ToList();
			}

			int count = 1;

			string result = preferedName;

			if (fistNameWithIndex)
			{
				result += ":1";
			}
			// Sibling names are re-read on each pass, so a long run of taken names costs one full
			// listing per step.
			while (occs().Contains(result))
			{
				count++;
				result = $"{preferedName}:{count}";
			}

			return result;
		}
		/// <summary>
		/// Удалить PRIBEREN данные окказии
		/// </summary>
		private void DeleteGenData()
		{
			AttributeHelper.DeleteAttributeSet(NativeObj, false);
		}
		/// <summary>
		/// Нативный объект Occurence
		/// </summary>
		internal ComponentOccurrence NativeObj { get; private set; }

		/// <summary>
		/// Определение нативного объекта
		/// </summary>
		internal ComponentDefinition NativeDefinition
		{
			get
			{
				// Uses the placed occurrence's definition when there is one, else the wrapped
				// definition's.
				return NativeObj?.Definition ?? this._Definition.ComponentDefinition;
			}
		}

		/// <summary>
		/// PRIBEREN определение
		/// </summary>
		internal InvOccurenceDefinition Definition
		{
			get
			{
				return this._Definition;
			}
			set
			{
				// Swapping the definition replaces the native occurrence: placement and grounding
				// are saved, the old occurrence and its data are deleted, and a new one is added
				// in the same parent assembly.
				if (this._Definition != value)
				{
					Matrix mtxExisting = null;
					bool grounded = true;
					AssemblyComponentDefinition parentDef = null;
					if (this.NativeObj != null)
					{
						mtxExisting = this.NativeObj.Transformation?.Copy();
						grounded = this.NativeObj.Grounded;
						parentDef = this.NativeObj.Parent;
						this.DeleteNativeObject();
					}
					this._Definition = value;
					// Without a previous native occurrence there is no parent, so the new
					// definition stays unplaced.
					if (parentDef != null)
					{
						this.GenerateNativeOccurence(this._Definition.ComponentDefinition, parentDef);
						// Set after adding, because the new occurrence is first placed with an
						// identity matrix.
						this.NativeObj.Transformation = mtxExisting;
						this.NativeObj.Grounded = grounded;
					}
				}
			}
		}

		/// <summary>
		/// Закрыть документы, которые не видны
		/// </summary>
		internal void CloseUnvisibleDocs()
		{
			this._Definition.CloseUnvisibleDocs();
		}

		/// <summary>
		/// Освободить нативный документ
		/// </summary>
		internal void ReleaseDefinitionDocument()
		{
			this._Definition.ReleaseDocument();
		}

		internal void UpdateDefinitionDocument()
		{
			this._Definition.UpdateDocument();
		}

		/// <summary>
		/// Сгенерировать нативный окказии
		/// </summary>
		/// <param name="nativeDefinition"></param>
		/// <param name="parentDefinition"></param>
		internal void GenerateNativeOccurence(ComponentDefinition nativeDefinition, AssemblyComponentDefinition parentDefinition)
		{
			// The identity matrix comes from the definition's application; a null definition or
			// application ends in the exception below.
			Matrix mtxIdentity = (nativeDefinition?.Application as global::Inventor.Application)?.TransientGeometry?.CreateMatrix();
			if (mtxIdentity == null)
			{
				throw new Exception("Can't create mtxIdentity ");
			}
			this.NativeObj = parentDefinition.Occurrences.AddByComponentDefinition(nativeDefinition, mtxIdentity);
			// Inserts with grounding on, so the parts list is numbered in insertion order.
			this.NativeObj.Grounded = true; // Добавлено для правильной нумерации в спецификации по порядку добавления
		}

		/// <summary>
		/// Отвязать окказию от данных PRIBEREN и от платформы
		/// </summary>
		internal void DeleteNativeObject()
		{
			// Data is removed before Delete2 while NativeObj still points at the occurrence; the
			// document is released last.
			this.DeleteGenData();
			this.NativeObj?.Delete2(true);
			this.NativeObj = null;
			this.ReleaseDefinitionDocument();
		}

		/// <summary>
		/// Отвязать окказию от данных PRIBEREN и от платформы
		/// </summary>
		internal void ReleaseNativeObject()
		{
			this.DeleteGenData();
			this.NativeObj = null;
		}

		#endregion Methods
	}
}
