// The data node is meant wherever the code says Node: files that also import H5.Core.dom (whose nested
// dom.Node would make the name ambiguous) keep resolving Node to the schema type.
global using Node = Mosaik.Schema.Node;
