<%@ Control %>
