<%-- Stand-in of the Welririx host: the view of the journal run viewer. --%>
<%@ Page %>
