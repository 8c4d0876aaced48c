/*
 * Contract for one item of a Channel: text, link, read flag, author and publication date.
 */
using System;

namespace BlogReader
{
	public interface IItem
	{
		//声明对应的属性
		 string Description{get;set;}
		 string Html{get;}
		 string Link{get;set;}
         string Title{get;set;}
		 bool IsReaded{get;set;}
		 string Author{get;}
	     DateTime PubDate{get;set;}
		 Channel Channel{get;}
	}
}
