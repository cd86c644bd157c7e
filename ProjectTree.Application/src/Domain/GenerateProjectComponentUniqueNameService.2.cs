/*
 * Builds a name by appending the smallest positive counter, from 1 up to a configurable ceiling,
 * to a template, so that the result is absent from the names already in use.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProjectTree.Application.Domain
{
	internal class GenerateProjectComponentUniqueNameService : IGenerateProjectComponentUniqueNameService
	{
		private readonly int _maxCount;

		public GenerateProjectComponentUniqueNameService(int maxCount = int.MaxValue)
		{
			_maxCount = maxCount;
		}

		public string GenerateByTemplateName(string templateName, IEnumerable<string> usingNames)
		{
			if (string.IsNullOrEmpty(templateName))
				throw new ArgumentException(null, nameof(templateName));

			// The names are copied into an array once, so the sequence is not enumerated again for
			// each candidate.
			string[] usingNameArray = usingNames.ToArray();

			// Example: template "Task" with "Task1" and "Task2" in use yields 3, giving "Task3".
			// If every candidate up to _maxCount is taken, FirstOrDefault returns 0.
			int value = Enumerable.Range(1, _maxCount)
				.FirstOrDefault(item =>
				{
					return usingNameArray.Contains(templateName + item.ToString()) == false;
				});

			// The range starts at 1, so 0 is never a real candidate and here means that no free
			// name was found.
			if (value == 0)
				throw new InvalidOperationException();

			return templateName + value.ToString();
		}
	}
}
