/*
 * Carries an Etag string and a list of Message updates.
 */
using RalsaLix.Core.Models;
using System.Collections.Generic;

namespace RalsaLix.Core
{
  public class GetMessagesResponse
  {
    public string Etag { get; set; }
    public IList<Message> Updates { get; set; }
  }
}
